using System.Collections.Generic;
using Ixtelin.Synapse3.ViewModelCommon;

namespace Ixtelin.Synapse3.Model
{
    /// <summary>
    /// A macro stored on-board, or one that does not fit (IsSupported false).
    /// </summary>
    public class JillStoredMacros : ObservableObject
    {
        bool isSupported;
        string macroName;
        int requiredMem;

        public bool IsSupported
        {
            get { return isSupported; }
            set { SetProperty(ref isSupported, value); }
        }

        public string MacroName
        {
            get { return macroName; }
            set { SetProperty(ref macroName, value); }
        }

        // Percent of on-board memory the macro takes.
        public int RequiredMem
        {
            get { return requiredMem; }
            set { SetProperty(ref requiredMem, value); }
        }

        // Names of the on-board profiles that use the macro.
        public List<string> ProfileNames { get; } = new List<string>();
    }
}
