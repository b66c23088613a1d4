namespace Aras.TreeGridView.Model.CellView
{
    /// <summary>
    /// How the client shows a cell; a builder method sets one of the views below on its tree cell.
    /// </summary>
    public abstract class BaseView
    {
    }

    /// <summary>A link that opens the item.</summary>
    public class ItemView : BaseView
    {
        public string TypeName { get; set; }

        public string Id { get; set; }
    }

    /// <summary>A value of a list, shown by its label.</summary>
    public class ListView : BaseView
    {
        public string MetadataListName { get; set; }

        public string ListValue { get; set; }
    }

    public class DateView : BaseView
    {
        public string DateFormat { get; set; }
    }

    public class DecimalView : BaseView
    {
        public int? Scale { get; set; }

        public int? Precision { get; set; }
    }

    public class FloatView : BaseView
    {
    }

    public class IntegerView : BaseView
    {
    }

    public class BooleanView : BaseView
    {
    }

    public class ColorView : BaseView
    {
    }
}
