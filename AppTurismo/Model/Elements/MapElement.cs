/*
 * A map page built on a detail element, with its own child elements, an optional radius and a map
 * style string.
 */
namespace AppTurismo.Model.Elements
{
    using System;
    using System.Collections.Generic;
    using Xamarin.Forms;

    public class MapElement : DetailElement
    {
        public List<BaseElement> ChildElements { get; set; }
        public double? MapRadius { get; set; }
        public string GoogleMapsStyle { get; set; }

        /// <summary>
        /// Detail information counts as present only when MainText is non-empty.
        /// </summary>
        public bool HasDetailInfo { get { return !String.IsNullOrEmpty(MainText); } }
    }
}
