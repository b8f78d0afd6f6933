/*
 * Models a list page whose children can be narrowed by option filters and by a distance range
 * around a reference point. AddFilter keeps only filters that offer a real choice.
 * ListElementDistanceFilter decides whether an element lies within the range.
 */
using System.Collections.Generic;

namespace AppTurismo.Model.Elements
{
    public class ListElement : BaseElement
	{
        public string HeaderImage { get; set; }
        public string HeaderTitle { get; set; }
        public string HeaderSubtitle { get; set; }
        public List<BaseElement> ChildElements { get; set; }
        public List<ListElementFilter> Filters { get; set; }
        public ListElementDistanceFilter DistanceFilter { get; set; }

        /// <summary>
        /// Drops a null filter and any filter with fewer than two options, since with one option
        /// there is nothing to choose; the list is created on first use.
        /// </summary>
        internal void AddFilter(ListElementFilter filter)
        {
            if (filter == null || filter.IsEmptyOrSingleOption())
                return;

            if (Filters == null)
            {
                Filters = new List<ListElementFilter>();
            }
            Filters.Add(filter);
        }
    }


    public class ListElementDistanceFilter
    {
        public string Location { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Range { get; set; }

        /// <summary>
        /// A range of zero or less means no distance filtering.
        /// </summary>
        public bool IsSet { get { return (Range > 0.0); } }

        public ListElementDistanceFilter()
        {
            Range = 0.0;
        }

        /// <summary>
        /// If the source element is null or lacks either coordinate, Range stays 0, so the filter
        /// is unset and accepts every element.
        /// </summary>
        public ListElementDistanceFilter(BaseElement fromElement, double range)
        {
            if (fromElement != null && fromElement.IsPositionPresent)
            {
                Location = fromElement.Title;
                Latitude = fromElement.Latitude.Value;
                Longitude = fromElement.Longitude.Value;
                Range = range;
            }
        }

        /// <summary>
        /// A null element never matches, and an unset filter accepts any other element. A set
        /// filter rejects elements without coordinates and compares the distance from the stored
        /// point with Range for the rest.
        /// </summary>
        public bool Matches(BaseElement toElement)
        {
            if (toElement == null)
            {
                return false;
            }
            else if (Range > 0.0)
            {
                if (toElement.IsPositionPresent)
                {
                    var distance = Utility.Location.distanceInKmBetweenEarthCoordinates(Latitude, Longitude, toElement.Latitude.Value, toElement.Longitude.Value);
                    return (distance) <= Range;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }
    }
}
