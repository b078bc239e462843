/*
 * Defines two titled groups of content items: BaseItemsTupleGroup holds items paired as tuples,
 * and BaseItemsGroup holds single items plus a BaseItemType and an optional MediaFilterModel. Each
 * passes the given collection to the base constructor.
 */
using System;
using CyleRia.Models.Views;

namespace CyleRia.Extensions
{
    public class BaseItemsTupleGroup : ObservableRangeCollection<Tuple<BaseContentModel, BaseContentModel>>
    {
        public BaseItemsTupleGroup(ObservableRangeCollection<Tuple<BaseContentModel, BaseContentModel>> collection, string title) : base(collection)
        {
            Title = title;
        }

        public string Title { get; set; }
    }

    public class BaseItemsGroup : ObservableRangeCollection<BaseContentModel>
    {
        /// <summary>
        /// mediaFilterCategory defaults to null, so a group built without a filter leaves
        /// MediaFilterCategory null.
        /// </summary>
        public BaseItemsGroup(ObservableRangeCollection<BaseContentModel> collection, string title, BaseItemType type, MediaFilterModel mediaFilterCategory = null) : base(collection)
        {
            Title = title;
            Type = type;
            MediaFilterCategory = mediaFilterCategory;
        }

        public string Title { get; set; }
        public BaseItemType Type { get; set; }
        public MediaFilterModel MediaFilterCategory { get; set; }
    }
}
