using System;
using SQLite;

namespace welviTec.Model
{
    /// <summary>
    /// Records that the user closed an onboarding screen or info bar, by name.
    /// </summary>
    public class UserInfoClosure
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Name { get; set; }
        public DateTime DateClosed { get; set; }
    }
}
