/*
 * Enums for the five sign categories and six stand positions numbered one to six.
 */
namespace ParkingGIS.Models
{
    public enum SignTypes
    {
        Common,
        Mandatory,
        Prohibitory,
        Warning,
        Priority
    }
    public enum Position
    {
        First = 1,
        Second = 2,
        Third = 3,
        Fourth = 4,
        Fifth = 5,
        Sixth = 6
    }

}
