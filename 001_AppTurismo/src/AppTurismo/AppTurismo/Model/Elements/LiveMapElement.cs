namespace AppTurismo.Model.Elements
{
    using Xamarin.Forms;

    public class LiveMapElement : MapElement
    {
        public int UpdateDelay { get; internal set; }

        public int MaxRetries { get; internal set; }
    }
}
