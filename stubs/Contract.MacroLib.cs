// Stand-in for the device-service's macro contract Contract.MacroLib, which can't be had here.
using System;

namespace Contract.MacroLib
{
    public class Macro
    {
        public Guid Id { get; set; }
        public string Name { get; set; }

        // Bytes the recorded macro takes.
        public int Length { get; set; }

        public bool IsValid()
        {
            return Id != Guid.Empty && Length > 0;
        }

        internal Macro Copy()
        {
            return (Macro)MemberwiseClone();
        }
    }
}
