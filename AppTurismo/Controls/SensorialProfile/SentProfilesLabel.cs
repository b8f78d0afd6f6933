/*
 * Renders a set of sensorial profile levels as an indented tree of small labels, one row for each
 * distinct level, including every ancestor reached through parent links. Setting SentProfiles
 * moves the CollectionChanged subscription from the old collection to the new one and rebuilds the
 * rows, and any later change to the collection rebuilds all of them again. A rebuild first gathers
 * the distinct levels by id and turns them into HierarchicalText nodes linked by parent id under a
 * root node with no text. It then walks that tree depth first and adds one row per node, with left
 * padding that grows by 20 for each level of depth.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppTurismo.Model.SensorialProfile;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace AppTurismo.Controls.SensorialProfile
{
    class SentProfilesLabel : StackLayout
    {
        #region Bindable Properties

        /// <summary>
        /// The default is null, the binding is TwoWay, and OnSentProfilesCollectionChanged runs on
        /// every assignment.
        /// </summary>
        public static readonly BindableProperty SentProfilesProperty = BindableProperty.Create(nameof(SentProfiles), typeof(System.Collections.ObjectModel.ObservableCollection<SensorialProfileLevel>), typeof(SentProfilesLabel), null, BindingMode.TwoWay, null, OnSentProfilesCollectionChanged);

        public System.Collections.ObjectModel.ObservableCollection<SensorialProfileLevel> SentProfiles
        {
            get
            {
                return (System.Collections.ObjectModel.ObservableCollection<SensorialProfileLevel>)GetValue(SentProfilesProperty);
            }
            set
            {
                SetValue(SentProfilesProperty, value);
            }
        }

        /// <summary>
        /// Unhooking the old collection stops a collection that is no longer shown from triggering
        /// rebuilds. A null new value leaves the current rows in place.
        /// </summary>
        static void OnSentProfilesCollectionChanged(BindableObject bindable, object oldValue, object newValue)
        {
            SentProfilesLabel sentProfilesLabel = bindable as SentProfilesLabel;
            if (sentProfilesLabel == null)
            {
                return;
            }

            if (oldValue is System.Collections.ObjectModel.ObservableCollection<SensorialProfileLevel> oldCollection)
            {
                oldCollection.CollectionChanged -= sentProfilesLabel.UpdateCollection;
            }

            if (newValue is System.Collections.ObjectModel.ObservableCollection<SensorialProfileLevel> newCollection)
            {
                newCollection.CollectionChanged += sentProfilesLabel.UpdateCollection;
                sentProfilesLabel.UpdateChildren();
            }
        }

        void UpdateCollection(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateChildren();
        }

        #endregion

        /// <summary>
        /// A tree node keyed by id, where a null parentId marks a top-level node.
        /// </summary>
        class HierarchicalText
        {
            public string parentId;
            public string id;
            public string text;
            public List<HierarchicalText> children = new List<HierarchicalText>();

            /// <summary>
            /// Appends every node whose parentId equals this node's id, then recurses into each
            /// child, so one call on a node builds its whole subtree from the flat list.
            /// </summary>
            public void FindChildren(IEnumerable<HierarchicalText> collection)
            {
                children.AddRange(collection.Where(t => t.parentId == id));
                foreach (HierarchicalText child in children)
                {
                    child.FindChildren(collection);
                }
            }
        }

        /// <summary>
        /// A root node with no text, rebuilt on each update; only its children and their
        /// descendants become rows.
        /// </summary>
        private HierarchicalText rootText;

        public SentProfilesLabel()
        {
            this.Orientation = StackOrientation.Vertical;
            this.Spacing = 0;
        }

        /// <summary>
        /// The rows are cleared before rebuilding, so they never pile up across updates. Top-level
        /// nodes start at depth 0.
        /// </summary>
        void UpdateChildren() {
            this.Children.Clear();
            UpdateHierarchy();
            foreach (HierarchicalText child in rootText.children)
            {
                AddTextLevel(child, 0);
            }
        }

        /// <summary>
        /// Walks from each profile up through its parent links and adds each level not yet seen by
        /// id, so shared ancestors appear once. For example, profiles B and C that both have parent
        /// A yield the distinct levels A, B and C.
        /// </summary>
        void UpdateHierarchy() {
            List<SensorialProfileLevel> distinct = new List<SensorialProfileLevel>();

            foreach (SensorialProfileLevel profile in SentProfiles)
            {
                SensorialProfileLevel lvl = profile;
                while (lvl != null)
                {
                    if(!distinct.Any(e => e.id == lvl.id)) distinct.Add(lvl);
                    lvl = lvl.parent;
                }
            }

            // Sorting by id fixes the order of siblings, because FindChildren keeps the order of
            // this list.
            distinct = distinct.OrderBy(e => e.id).ToList();
          
            List<HierarchicalText> textList = distinct.ConvertAll(l =>
            {
                return new HierarchicalText()
                {
                    id = l.id,
                    parentId = l.parent != null ? l.parent.id : null,
                    text = l.managedDescription
                };
            });
            rootText = new HierarchicalText();
            // Only levels with no parent hang directly under the root, and each one then pulls in
            // its own descendants.
            rootText.children.AddRange(textList.Where(t => t.parentId == null));
            foreach (var el in rootText.children)
            {
                el.FindChildren(textList);
            }
        }

        /// <summary>
        /// Adds rows in pre-order, so a parent's row comes before its children's rows and each
        /// child is indented one level deeper.
        /// </summary>
        void AddTextLevel(HierarchicalText level, int index) {
            Children.Add(getlabel(level.text, index));
            if (level.children != null) {
                foreach (HierarchicalText child in level.children)
                {
                    AddTextLevel(child, index + 1);
                }
            }
        }

        /// <summary>
        /// Each row is a 10x10 triangle icon followed by a small label that truncates at the tail.
        /// The left padding is the indentation level times 20, so depth 2 gives a padding of 40.
        /// </summary>
        View getlabel(String text, int indentationLevel) {
            StackLayout stackLayout = new StackLayout()
            {
                Padding = new Thickness(indentationLevel * 20, 0, 0, 0),
                Spacing = 4,
                Orientation = StackOrientation.Horizontal
            };
            stackLayout.Children.Add(new CachedImage()
            {
                Source = "rightTriangle.png",
                HeightRequest = 10,
                WidthRequest = 10,
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Start
            });
            stackLayout.Children.Add(new Label()
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Start,
                Text = text,
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = Application.Current.Resources["lightLabelFontFamily"] as OnPlatform<string>,
                TextColor = Color.Black
            });
            return stackLayout;
        }
    }
}
