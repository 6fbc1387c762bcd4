namespace DrareTo
{
    public class TunerSettings
    {
        #region [Members]

        private string _name;
        private string _email;
        private string _phone;
        private string _website;
        /// <summary>
        /// -1 is the unset value; Clear restores it.
        /// </summary>
        private int _id = -1;
        /// <summary>
        /// A new instance starts with custom tunes on, but Clear sets both flags to false, so
        /// cleared and fresh settings differ.
        /// </summary>
        private bool _sellsCustomTunes = true, _sellsOtsTunes;

        #endregion;

        public int Id
        {
            get => _id;
            set => _id = value;
        }

        public string Name
        {
            get => _name;
            set => _name = value;
        }

        public string Email
        {
            get => _email;
            set => _email = value;
        }

        public string Phone
        {
            get => _phone;
            set => _phone = value;
        }

        public string Website
        {
            get => _website;
            set => _website = value;
        }

        public bool SellsCustomTunes
        {
            get => _sellsCustomTunes;
            set => _sellsCustomTunes = value;
        }

        public bool SellsOtsTunes
        {
            get => _sellsOtsTunes;
            set => _sellsOtsTunes = value;
        }

        /// <summary>
        /// Null instead of a bare scheme when no email is set.
        /// </summary>
        public string EmailUrl => string.IsNullOrWhiteSpace(Email) ? null : "mailto:" + Email;

        /// <summary>
        /// Strips dashes and spaces, e.g. "555 12-34" becomes tel:5551234; other characters pass
        /// through.
        /// </summary>
        public string PhoneUrl => string.IsNullOrWhiteSpace(Phone) ? null : "tel:" + Phone.Replace("-", "").Replace(" ", "");

        public void Clear()
        {
            Id = -1;
            Name = null;
            Email = null;
            Phone = null;
            Website = null;
            SellsCustomTunes = false;
            SellsOtsTunes = false;
        }
    }
}
