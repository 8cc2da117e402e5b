using System;

namespace DorteRel.Models
{
    /// <summary>
    /// Session data for a signed-in user.
    /// </summary>
    public class UserModel
    {
        public String Username { get; set; }
        public int UserId { get; set; }
        public String Token { get; set; }
        public String Host { get; set; }
    }
}
