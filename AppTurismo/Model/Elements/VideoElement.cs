namespace AppTurismo.Model.Elements
{
    using Xamarin.Forms;

    /// <summary>
    /// Unlike ExternalVideoElement, Source is not localized here.
    /// </summary>
    public class VideoElement : BaseElement
    {
        public string Source { get; set; }
    }
}
