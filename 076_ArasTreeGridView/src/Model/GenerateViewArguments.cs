using System.Collections.Generic;
using Aras.IOM;

namespace Aras.TreeGridView.Model
{
    /// <summary>
    /// A holder of the arguments received from the client-side which are needed to build and evaluate the query definition.
    /// </summary>
    public class GenerateViewArguments
    {
        /// <summary>
        /// A session based Innovator object.
        /// </summary>
        public Innovator Innovator { get; set; }

        /// <summary>
        /// Dictionary of ref IDs and currently selected IDs - represents the start condition.
        /// </summary>
        public Dictionary<string, string[]> StartCondition { get; set; }

        /// <summary>
        /// Holds the row context which is necessary for "Show more..." and infinite scroll.
        /// </summary>
        public RowContextData RowContextData { get; set; }

        /// <summary>
        /// <see cref="ShowMoreOffsetInfo"/> used for "Show more..." and infinite scroll.
        /// </summary>
        public ShowMoreOffsetInfo ShowMoreOffsetInfo { get; set; }

        /// <summary>
        /// Fetch count. If greater than 0 then it is used in the query as a limit.
        /// </summary>
        public int? CurrentFetch { get; set; }

        /// <summary>
        /// The amount of levels which will be expanded after generating the view.
        /// </summary>
        public int LevelsToExpand { get; set; }
    }
}
