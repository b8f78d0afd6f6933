/*
 * A home-type menu element whose HasVr reports whether a VR element id is set.
 */
namespace AppTurismo.Model.Elements
{
    public class MenuElement : HomeElement
    {
        public ElementId VRElementId { get; set; }

        public override bool HasVr { get { return VRElementId != null; } }
    }
}
