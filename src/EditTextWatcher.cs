/*
 * Watches one edit field and tells the listener only when its text crosses between empty and
 * non-empty, passing along the owning editor control.
 */
using Android.Text;
using Android.Widget;

namespace MyStuff
{
    internal class EditTextWatcher : Java.Lang.Object, ITextWatcher
    {
        private IContactDetailsItemEditorControlListener _listener;
        private EditText _editText;
        private ContactDetailsItemEditorControl _ctrl;
        private string _textBeforeChange;

        public EditTextWatcher(EditText editText, ContactDetailsItemEditorControl ctrl, IContactDetailsItemEditorControlListener listener)
        {
            _editText = editText;
            _ctrl = ctrl;
            _listener = listener;
        }

        public void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after)
        {
            // The text is read from the view rather than from the callback arguments and is
            // compared with the new text in OnTextChanged.
            _textBeforeChange = _editText.Text;
        }

        public void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count)
        {
            string curText = _editText.Text;

            // Only transitions fire: empty to non-empty calls OnDetailsEntered, non-empty to empty
            // calls OnDetailsCleared, and edits that keep the text non-empty, like "ab" to "abc",
            // call nothing.
            if (string.IsNullOrEmpty(_textBeforeChange))
            {
                if (!string.IsNullOrEmpty(curText))
                    _listener.OnDetailsEntered(_ctrl);
            }
            else if (string.IsNullOrEmpty(curText))
                _listener.OnDetailsCleared(_ctrl);
        }

        public void AfterTextChanged(IEditable s)
        {
        }
    }
}
