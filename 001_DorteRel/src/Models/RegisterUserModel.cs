/*
 * Carries a username, timezone, phone number and full name for registration.
 */
using System;

namespace DorteRel.Models
{
    public class RegisterUserModel
    {
        public String Username { get; set; }
        public String Timezone { get; set; }
        public String Phonenumber { get; set; }
        public String Fullname { get; set; }
    }
}
