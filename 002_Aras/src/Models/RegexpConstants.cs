namespace Models
{
    /// <summary>
    /// Regex patterns built from string pieces; the anchors and groups have to stay balanced when
    /// the pieces are edited.
    /// </summary>
    internal static class RegexpConstants
    {
        // characters of alphabet or numbers
        internal const string AlphaNumericsGroup = @"a-zA-Z0-9";

        // strings of only letters, numbers and underscores
        internal const string AlphanumericUnderscoresExp = @"^[" + AlphaNumericsGroup + @"_]*$";

        // base64 string: [data:<mediatype>[;base64],]<data>
        internal const string Base64Exp = @"^" +
                                          @"(?:data:" +
                                              @"([a-z]+/[a-z]+(;[a-z-]+=[a-z-]+)?)?" +           //mediatype
                                              @"(;base64)?" +                                   //base64 mark
                                              @"," +                                            //comma separator
                                          @")*" +
                                          @"(?:[A-Za-z0-9+/]{4})*(?:[A-Za-z0-9+/]{2}==|[A-Za-z0-9+/]{3}=)?" +    //base 64 body
                                          @"$";

        // date/time strings
        // combination of letters and numbers seperated by some special symbol :,+,., -, / or space
        internal const string DateTimeExp = @"^(?:[" + AlphaNumericsGroup + @"][ \.a-zA-Z0-9:/+-]*)?[" + AlphaNumericsGroup + @"]$";

        /// <summary>
        /// Matches an empty string or text that begins with &lt;Item and ends with &lt;/Item&gt;;
        /// the content between is not checked.
        /// </summary>
        internal const string ItemOrEmptyExp = @"(^$|^\s*<Item[\s\S]*</Item>\s*$)";
        internal const string ItemExp = @"^\s*<Item[\s\S]*</Item>\s*$";

        /// <summary>
        /// Matches an empty string or text wrapped in braces; this is only a shape check, not a
        /// JSON parse.
        /// </summary>
        internal const string JsonOrEmptyExp = @"(^$|^\s*{[\s\S]*}\s*$)";
    }
}
