/*
 * Declares the asynchronous contact service: each operation is a void method paired with a
 * Completed event whose MyStuffServiceResponse carries the typed result, so a caller learns the
 * outcome only through the event. Results are an opened flag, contact lists, new ids, one updated
 * contact or a count, and Pause echoes its userData.
 */
using System;
using System.Collections.Generic;

namespace MyStuff
{
    internal interface IMyStuffService
    {
        event EventHandler<MyStuffServiceResponse<int>> PauseCompleted;
        void Pause(int mSecToPause, int userData);

        event EventHandler<MyStuffServiceResponse<bool>> OpenDatabaseCompleted;
        void OpenDatabase(string filename);

        event EventHandler<MyStuffServiceResponse<List<Contact>>> GetDeviceContactsCompleted;
        void GetDeviceContacts();

        event EventHandler<MyStuffServiceResponse<List<Guid>>> ImportContactsCompleted;
        void ImportContacts(IEnumerable<Contact> contacts, bool move, bool makeFavorites);

        event EventHandler<MyStuffServiceResponse<List<Contact>>> GetContactsCompleted;
        void GetContacts();

        event EventHandler<MyStuffServiceResponse<Contact>> ToggleFavoriteCompleted;
        void ToggleFavorite(Guid contactId);

        event EventHandler<MyStuffServiceResponse<int>> DeleteContactsCompleted;
        void DeleteContacts(IEnumerable<Guid> ids);

        event EventHandler<MyStuffServiceResponse<int>> ExportContactsCompleted;
        void ExportContacts(IEnumerable<Guid> ids);

        event EventHandler<MyStuffServiceResponse<Contact>> SaveContactCompleted;
        void SaveContact(Contact contact, bool addAsFavorite);
    }
}
