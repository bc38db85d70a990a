/*
 * Represents one row of a contact list: a header row when built from a header string, or a contact
 * row when built from a Contact, plus two selection flags.
 */
namespace MyStuff
{
    internal class ContactViewModel
    {
        public ContactViewModel(string header)
        {
            Header = header;
            IsHeader = true;
        }

        public ContactViewModel(Contact contact)
        {
            Contact = contact;
            IsHeader = false;
        }

        public bool IsHeader { get; private set; }
        public string Header { get; private set; }
        public Contact Contact { get; private set; }
        
        public bool AllowSelection { get; set; }
        public bool Selected { get; set; }
    }
}
