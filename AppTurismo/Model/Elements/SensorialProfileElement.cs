/*
 * An element that reaches a tree of sensorial profile levels through its root level. It also
 * carries a product id and an observable collection of correct profiles. It has no access
 * modifier, so it is internal.
 */
using System.Collections.ObjectModel;
using AppTurismo.Model.AspectDefinitions;
using AppTurismo.Model.SensorialProfile;
using Xamarin.Forms;

namespace AppTurismo.Model.Elements
{
    class SensorialProfileElement : BaseElement
    {
        public SensorialProfileLevel RootSensorialProfileLevel { get; set; }

        public string ProductId { get; set; }

        public ObservableCollection<SensorialProfileLevel> CorrectProfiles { get; set; }
    }
}
