/*
 * Holds the username and password. Each is required, so annotation validation reports the Greek
 * message when one is null, empty or only whitespace.
 */
using System.ComponentModel.DataAnnotations;

namespace ParkingGIS.Services
{
    public class LoginModel
    {
        [Required(ErrorMessage = "Το όνομα χρήστη είναι υποχρεωτικό.")]
        public string Username { get; set; }

        [Required(ErrorMessage = "Ο κωδικός είναι υποχρεωτικός.")]
        public string Password { get; set; }
    }
}
