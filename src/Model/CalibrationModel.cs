using Ixtelin.Synapse3.ViewModelCommon;

namespace Ixtelin.Synapse3.Model
{
    /// <summary>
    /// The mouse's calibration settings; the mouse page only holds it.
    /// </summary>
    public class CalibrationModel : ObservableObject
    {
    }
}
