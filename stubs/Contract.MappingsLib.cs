// Stand-in for the device-service's mapping contract Contract.MappingsLib, which can't be had here.
using System;
using System.Collections.Generic;

namespace Contract.MappingsLib
{
    public enum MappingGroup
    {
        KeyboardGroup,
        MacroGroup,
    }

    public class MacroGroup
    {
        public Guid Id { get; set; }
    }

    public class Mapping
    {
        public MappingGroup MappingGroup { get; set; }
        public MacroGroup MacroGroup { get; set; }
    }

    public class DeviceMappings
    {
        public List<Mapping> MappingList { get; set; }
    }
}
