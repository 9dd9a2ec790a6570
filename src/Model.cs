/*
 * Rows that the bot reads from the web client and the grids show.
 */
namespace ScraperCore.Model
{
    public class Contact
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool Checked { get; set; }
    }

    public class Group
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool Checked { get; set; }
    }

    public class UserModel
    {
        public string FirstLastName { get; set; }
        public string UserName { get; set; }
    }
}

namespace TgContactMarket.model
{
    /// <summary>
    /// A user typed in or imported by name: "+" and digits for a phone number, else a user name.
    /// </summary>
    public class SendModel
    {
        public string Name { get; set; }

        /// <summary>
        /// The chat address the bot opens: the phone number as it is, a user name after "@".
        /// </summary>
        public string Id => Name.StartsWith("+") ? Name : "@" + Name;
    }
}
