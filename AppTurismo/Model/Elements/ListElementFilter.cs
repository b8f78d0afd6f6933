/*
 * Holds one user-facing filter for a list: its options, which of them are selected, and the rule
 * that decides whether an option id passes. AddOption skips blank entries and, unless allowed,
 * repeated ids, and can keep the list sorted. SelectIndex changes the selection the way a
 * drop-down or a set of checkboxes would. BaseElement.IsInFilters combines Matches and
 * NothingSelected over an element's filter matches.
 */
namespace AppTurismo.Model.Elements
{
    using System;
    using System.Collections.Generic;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public class ListElementFilter
    {
        public enum FilterDisplayType
        {
            DropDown,
            Checkboxes
        }

        public class ListElementFilterOption
        {
            public string Id { get; set; }
            public string DisplayValue { get; set; }
            public bool Selected { get; set; }

            public ListElementFilterOption()
                : this(string.Empty, string.Empty)
            {
            }

            public ListElementFilterOption(string id, string displayValue)
            {
                Id = id;
                DisplayValue = displayValue;
                Selected = false;
            }

            internal bool Matches(string id)
            {
                return Id == id;
            }
        }

        /// <summary>
        /// Ids added so far, used to reject repeats. It is kept apart from Options and, being a
        /// private field, is not written by XmlSerializer.
        /// </summary>
        private List<string> _ids;

        public string Id { get; set; }
        public string Title { get; set; }
        public bool AllowDuplicateIds { get; set; }
        public FilterDisplayType DisplayType { get; set; }
        public List<ListElementFilterOption> Options { get; private set; }
        public string Placeholder { get; set; }
        // optional sorting option, if you add options randomly
        public bool AutoSort { get; set; }

        // for XML Serializer
        public ListElementFilter()
            : this(string.Empty, string.Empty, string.Empty, FilterDisplayType.DropDown, false, false)
        { }

        public ListElementFilter(string id, string title, string placeholder, FilterDisplayType displayType = FilterDisplayType.DropDown, bool autoSort = false, bool duplicates = false)
        {
            AutoSort = autoSort;
            Id = id;
            Title = title;
            Placeholder = placeholder;
            DisplayType = displayType;
            AllowDuplicateIds = duplicates;
            Options = new List<ListElementFilterOption>();
            _ids = new List<string>();
        }

        internal bool Matches(FilterMatch match)
        {
            return (match.Filter == Id) && Matches(match.Value);
        }

        /// <summary>
        /// Ignores a blank id or text, and a repeated id unless duplicates are allowed. Checkbox
        /// options start selected, so each one accepts its value until it is unticked; drop-down
        /// options start unselected. With AutoSort the whole list is re-sorted by display text
        /// after every add.
        /// </summary>
        public void AddOption(string id, string text)
        {
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(text))
                return;

            if ((!AllowDuplicateIds) && (_ids.Contains(id)))
                return;

            _ids.Add(id);
            var newOpt = new ListElementFilterOption(id, text);
            if (DisplayType == FilterDisplayType.Checkboxes)
                newOpt.Selected = true;
            Options.Add(newOpt);

            if (AutoSort)
                Options.Sort((a, b) => a.DisplayValue.CompareTo(b.DisplayValue));
        }

        public void AddOption(string text)
        {
            // Uses the text as both id and display value.
            AddOption(text, text);
        }

        internal bool IsEmpty()
        {
            return (Options == null || Options.Count == 0);
        }

        internal bool IsEmptyOrSingleOption()
        {
            return (Options == null || Options.Count < 2);
        }

        /// <summary>
        /// True when there are no options or none is selected; IsInFilters lets an element that has
        /// no match for this filter pass only in that case.
        /// </summary>
        internal bool NothingSelected()
        {
            if (IsEmpty())
            {
                return true; // if empty, everything matches
            }
            foreach (var item in Options)
            {
                if (item.Selected)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Accepts the id when a selected option has exactly that Id, and rejects it when options
        /// are selected but none equals it. With nothing selected, a drop-down accepts everything
        /// while unticked checkboxes accept nothing. E.g. checkboxes A and B with only B ticked:
        /// "B" passes and "A" fails; untick B and both fail.
        /// </summary>
        public bool Matches(string id)
        {
            bool somethingSelected = false;
            foreach (ListElementFilterOption option in Options)
            {
                if (option.Selected)
                {
                    if (option.Matches(id))
                    {
                        return true;
                    }
                    else
                    {
                        somethingSelected = true;
                    }
                }
            }
            if (!somethingSelected)
            {
                return (DisplayType == FilterDisplayType.DropDown);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// For a drop-down, the option at selectedIndex becomes the only selected one and the flag
        /// is ignored; an index outside the list clears every selection. For checkboxes, only that
        /// option takes the given state. E.g. a drop-down with three options and index 1 ends up
        /// false, true, false.
        /// </summary>
        internal void SelectIndex(int selectedIndex, bool selected = true)
        {
            for (int i = 0; i < Options.Count; i++)
            {
                // Selects only the specified element if it's a dropdown menu,
                // sets the state of the specified checkbox otherwise

                switch (DisplayType)
                {
                    case FilterDisplayType.DropDown:
                        Options[i].Selected = (selectedIndex == i);
                        break;
                    case FilterDisplayType.Checkboxes:
                        if (selectedIndex == i)
                        {
                            Options[i].Selected = selected;
                        }
                        break;
                }
            }
        }
    }
}
