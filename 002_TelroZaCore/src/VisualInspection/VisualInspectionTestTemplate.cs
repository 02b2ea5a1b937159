/*
 * Root element for a test template that holds two child lists, Guide and OverviewItems, and
 * exposes one of them as Items according to ViewMode. The constructor subscribes to the collection
 * Items holds at that point, so adds, removes and resets there are copied into OverviewItems.
 * After ViewMode assigns another collection to Items, the handler stays attached to the first
 * collection only. The inherited fault level is computed from OverviewItems rather than Items.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using TelroZa.Core.Helpers;
using TelroZa.Core.Models;

namespace TelroZa.Core.VisualInspection
{
    public class VisualInspectionTestTemplate : VisualInspectionElement
    {
        private TestTemplateView viewMode;

        public VisualInspectionTestTemplate() {
            Guide = new ObservableCollectionItems<VisualInspectionElement>();
            OverviewItems = new ObservableCollectionItems<VisualInspectionElement>();
            Items.CollectionChanged += Items_CollectionChanged;
        }

        public enum TestTemplateView
        {
            Overview = 0,
            Guide = 1,
            /// <summary>
            /// The view that is not the guide, which is the overview.
            /// </summary>
            Normal = Overview
        }
        /// <summary>
        /// Guide for gathering info
        /// </summary>
        public ObservableCollectionItems<VisualInspectionElement> Guide { get; set; }

        /// <summary>
        /// For each ID in lstOrder, takes the first Guide element with that ID, so Guide IDs
        /// [5,7,9] with order [9,5,4] give [9,5]; unmatched IDs are skipped, and a repeated ID adds
        /// the same element twice.
        /// </summary>
        public void SortGuide(List<int> lstOrder)
        {
            var sortedGuide = new ObservableCollectionItems<VisualInspectionElement>();
            for (int i = 0; i < lstOrder.Count; ++i)
            {
                foreach (var item in Guide)
                {
                    if (item.ID == lstOrder[i])
                    {
                        sortedGuide.Add(item);
                        break;
                    }
                }
            }
            // Guide now refers to a new collection, so Items keeps the old one until ViewMode is
            // set again.
            Guide = sortedGuide;
        }


        /// <summary>
        /// The TestTemplate object
        /// </summary>
        public TestTemplate ItemBehind { get; set; }

        public TestTemplateView ViewMode
        {
            get => viewMode;
            set
            {
                // Reassigns Items on every set, even when the mode is unchanged.
                viewMode = value;
                switch (viewMode) {
                    case TestTemplateView.Overview: Items = OverviewItems; break;
                    case TestTemplateView.Guide: Items = Guide; break;
                }
            }
        }

        public ObservableCollectionItems<VisualInspectionElement> OverviewItems { get; set; }

        /// <summary>
        /// Temporary items
        /// </summary>
        private ObservableCollectionItems<VisualInspectionElement> TempItems { get; set; }


        /// <summary>
        /// Reset to empty
        /// </summary>
        public void Reset() {
            // Items is cleared before the two lists, whichever one it currently refers to.
            Items.Clear();
            Guide.Clear();
            OverviewItems.Clear();
        }

        /// <summary>
        /// Switch between two views
        /// </summary>
        public void SwitchView() {
            // Toggles between 0 and 1: Overview becomes Guide and Guide becomes Overview, since
            // Normal shares Overview's value.
            ViewMode = (TestTemplateView)(((int)ViewMode + 1) % 2);
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add, Remove and Reset are mirrored; other actions such as Replace or Move leave
            // OverviewItems unchanged.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (VisualInspectionElement item in e.NewItems)
                    {
                        OverviewItems.Add(item);
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (VisualInspectionElement item in e.OldItems)
                    {
                        OverviewItems.Remove(item);
                    }

                    break;
                case NotifyCollectionChangedAction.Reset:
                    OverviewItems.Clear();

                    break;
            }
        }
    }
}
