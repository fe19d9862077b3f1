using Contract.Common;
using Ixtelin.Synapse3.ViewModelCommon;

namespace Ixtelin.Synapse3.Model
{
    public class JillProfile : ObservableObject
    {
        string profileNameLocal;
        bool isDragged;

        // Placeholders of freed slots are made without a device profile, and their ProfileId is read.
        public Profile DeviceProfile { get; set; } = new Profile();

        public string ProfileNameLocal
        {
            get { return profileNameLocal; }
            set { SetProperty(ref profileNameLocal, value); }
        }

        // Language key of a placeholder's shown name.
        public string DragProfileLanguageKey { get; set; }

        public bool IsDragged
        {
            get { return isDragged; }
            set { SetProperty(ref isDragged, value); }
        }
    }
}
