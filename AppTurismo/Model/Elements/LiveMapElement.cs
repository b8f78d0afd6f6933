/*
 * A map element with two extra integer settings, UpdateDelay and MaxRetries.
 */
namespace AppTurismo.Model.Elements
{
    using Xamarin.Forms;

    public class LiveMapElement : MapElement
    {
        public int UpdateDelay { get; set; }

        public int MaxRetries { get; set; }
    }
}
