/*
 * Nests an enum naming four message kinds, from Error to Success.
 */
namespace ParkingGIS.Models
{
    public class MessageTypes
    {
        public enum Type
        {
            Error,
            Warning,
            Info,
            Success
        }
    }
}
