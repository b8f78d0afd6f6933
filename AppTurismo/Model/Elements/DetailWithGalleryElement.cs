/*
 * A detail element type that adds no fields beyond DetailElement.
 */
namespace AppTurismo.Model.Elements
{
    using Xamarin.Forms;

    public class DetailWithGalleryElement : DetailElement
    {
        public DetailWithGalleryElement()
        {}
    }
}
