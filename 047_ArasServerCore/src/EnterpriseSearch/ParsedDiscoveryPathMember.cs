/*
 * Turns a discovery path string into an ordered chain of members and renders each member as an SQL
 * join. Parse splits the path on '/', treats the first token as Start (must be "@root"), the last
 * as End (must be "@IndexedType") and any tokens between them as Middle item types. The
 * constructor matches each token against a regex for its position, fills default link properties,
 * strips parentheses and checks that the item type has those properties. ToRootProperty is the
 * column that links a member to the previous one, ToIndexedProperty the column the next member
 * links to, and GetJoinString combines the two across neighbouring members.
 */
#pragma warning disable SA1649 // FileNamesMustMatchTypeName
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;

namespace Aras.Server.Core.EnterpriseSearch
{
    /// <summary>
    /// From-To relationships chain member.
    /// </summary>
    internal class ParsedDiscoveryPathMember
    {
        public const string ReservedRoot = "@root";
        public const string ReservedIndexed = "@IndexedType";
        /// <summary>
        /// Splits the path into tokens; the backslash below is rejected outright.
        /// </summary>
        public const char Separator = '/';
        public const string WrongSeparator = "\\";

        /// <summary>
        /// ParsedDiscoveryPath writes these same alias values into its SELECT lists, so the two
        /// classes must keep them equal.
        /// </summary>
        public const string RootTableAlias = "RT";
        public const string IndexedTableAlias = "IT";
        internal const string RootTableName = "ROOT_TABLE";

        private const string PropertyId = "id";
        private const string PropertySourceId = "source_id";
        private const string PropertyRelatedId = "related_id";
        private const string RegexPropertyName = "([a-zA-Z_][a-zA-Z0-9_]*){1,32}";
        private const string RegexItemTypeName = "([a-zA-Z][a-zA-Z0-9_ ]*){1,30}";
        private const string TableAliasTemplate = "T{0}";

        /// <summary>
        /// The patterns have no ^ or $ anchors, so Regex.Match looks for the first fitting
        /// substring of a token rather than requiring the whole token to fit. Example Middle token:
        /// "(part_id)Part BOM(child_id)" gives to_root_property "(part_id)", type "Part BOM" and
        /// to_indexed_property "(child_id)".
        /// </summary>
        private static readonly Dictionary<ChainMemberPosition, string> RegexPatterns = new Dictionary<ChainMemberPosition, string>()
        {
            { ChainMemberPosition.Start, $"(?<type>@{RegexItemTypeName}){{1}}(?<property>\\({RegexPropertyName}\\))?" },
            { ChainMemberPosition.Middle, $"(?<to_root_property>\\({RegexPropertyName}\\))?(?<type>{RegexItemTypeName}){{1}}(?<to_indexed_property>\\({RegexPropertyName}\\))?" },
            { ChainMemberPosition.End, $"(?<property>\\({RegexPropertyName}\\))?(?<type>@{RegexItemTypeName}){{1}}" },
        };

        private readonly int _positionNumber;

        public ChainMemberPosition Position { get; }

        public ItemTypeInfo ItemType { get; }

        public string ToRootProperty { get; }

        public string ToIndexedProperty { get; }

        public bool IsTrackingRelationship
        {
            get
            {
                // The default source_id/related_id pair counts as tracking; only a Middle member
                // with both properties explicitly equal, such as "(x)A(x)", does not.
                return Position == ChainMemberPosition.Middle &&
                    ToRootProperty != ToIndexedProperty;
            }
        }

        public string TableAlias
        {
            get
            {
                if (Position == ChainMemberPosition.Start)
                {
                    return RootTableAlias;
                }
                else if (Position == ChainMemberPosition.End)
                {
                    return IndexedTableAlias;
                }
                else
                {
                    return string.Format(System.Globalization.CultureInfo.InvariantCulture, TableAliasTemplate, _positionNumber.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
            }
        }

        /// <summary>
        /// Parse rejects null types before calling this, and a token that fails its position's
        /// regex throws with the position and the token in the message.
        /// </summary>
        private ParsedDiscoveryPathMember([NotNull] string token, [NotNull] ChainMemberPosition position, int positionNumber, [AllowNull] ItemTypeInfo rootType, [AllowNull] ItemTypeInfo indexedType, [NotNull] ICacheItemType cacheItemType, [NotNull] ICacheProperties cacheProperties)
        {
            var regexMatch = Regex.Match(token, RegexPatterns[position]);
            if (regexMatch.Success)
            {
                _positionNumber = positionNumber;
                Position = position;
                switch (position)
                {
                    case ChainMemberPosition.Start:
                        {
                            // The type group keeps the '@', so the token text must equal "@root"
                            // exactly, case included.
                            if (regexMatch.Groups["type"].Value != ReservedRoot)
                            {
                                throw new DiscoveryPathParsingException($"Config must begin with \"{ReservedRoot}\" word!");
                            }

                            ItemType = rootType;
                            ToRootProperty = null;
                            // Start has no predecessor, so only the property toward the next
                            // member is kept.
                            ToIndexedProperty = regexMatch.Groups["property"].Value;
                        }

                        break;
                    case ChainMemberPosition.Middle:
                        {
                            // Only Middle tokens are looked up by name through the item type
                            // cache; Start and End take the types passed in.
                            ItemType = cacheItemType.GetItemType(CriteriaType.Name, regexMatch.Groups["type"].Value);
                            ToRootProperty = regexMatch.Groups["to_root_property"].Value;
                            ToIndexedProperty = regexMatch.Groups["to_indexed_property"].Value;
                        }

                        break;
                    case ChainMemberPosition.End:
                        {
                            if (regexMatch.Groups["type"].Value != ReservedIndexed)
                            {
                                throw new DiscoveryPathParsingException($"Config must end with \"{ReservedIndexed}\" word!");
                            }
                            ItemType = indexedType;
                            // The property written before "@IndexedType" is the indexed type's
                            // column that the previous member's ToIndexedProperty is joined to.
                            ToRootProperty = regexMatch.Groups["property"].Value;
                            ToIndexedProperty = null;
                        }

                        break;
                }

                // fill null to *ToProperty members
                if (string.IsNullOrEmpty(ToRootProperty))
                {
                    // Defaults: a bare Middle type links back through source_id and forward
                    // through related_id, End joins on its id, and Start exposes its id. For
                    // "@root/Part BOM/@IndexedType" this gives T1.source_id = RT.id and IT.id =
                    // T1.related_id.
                    if (position == ChainMemberPosition.Middle)
                    {
                        ToRootProperty = PropertySourceId;
                    }
                    else if (position == ChainMemberPosition.End)
                    {
                        ToRootProperty = PropertyId;
                    }
                }

                if (string.IsNullOrEmpty(ToIndexedProperty))
                {
                    if (position == ChainMemberPosition.Middle)
                    {
                        ToIndexedProperty = PropertyRelatedId;
                    }
                    else if (position == ChainMemberPosition.Start)
                    {
                        ToIndexedProperty = PropertyId;
                    }
                }

                // trim brackets
                if (!string.IsNullOrEmpty(ToRootProperty))
                {
                    // Captured groups include the literal parentheses, and Trim removes every
                    // leading and trailing one, leaving the bare property name; the defaults
                    // contain none.
                    ToRootProperty = ToRootProperty.Trim(new char[] { '(', ')' });
                }

                if (!string.IsNullOrEmpty(ToIndexedProperty))
                {
                    ToIndexedProperty = ToIndexedProperty.Trim(new char[] { '(', ')' });
                }

                // check that itemtype has properties
                if (position != ChainMemberPosition.Start && ItemType.GetProperty(cacheProperties, ToRootProperty) == null)
                {
                    throw new DiscoveryPathParsingException($"Itemtype \"{ItemType.Name}\" doesn't contain \"{ToRootProperty}\" property!");
                }

                if (position != ChainMemberPosition.End && ItemType.GetProperty(cacheProperties, ToIndexedProperty) == null)
                {
                    throw new DiscoveryPathParsingException($"Itemtype \"{ItemType.Name}\" doesn't contain \"{ToIndexedProperty}\" property!");
                }
            }
            else
            {
                throw new DiscoveryPathParsingException($"Invalid {position} token: {token}!");
            }
        }

        public enum ChainMemberPosition
        {
            Start,
            Middle,
            End,
        }

        /// <summary>
        /// Checks run in this order: null types, then a null or empty path, both of which throw
        /// ArgumentNullException, then any backslash.
        /// </summary>
        public static List<ParsedDiscoveryPathMember> Parse(ItemTypeInfo rootType, ItemTypeInfo indexedType, string discoveryPath, ICacheItemType cacheItemType, ICacheProperties cacheProperties)
        {
            if (rootType == null)
            {
                throw new ArgumentNullException(nameof(rootType));
            }

            if (indexedType == null)
            {
                throw new ArgumentNullException(nameof(indexedType));
            }

            if (string.IsNullOrEmpty(discoveryPath))
            {
                throw new ArgumentNullException(nameof(discoveryPath));
            }

            if (discoveryPath.Contains(WrongSeparator, StringComparison.Ordinal))
            {
                throw new ArgumentException($"Discovery path cannot contain \"{WrongSeparator}\" symbols, use \"{Separator}\" instead.", nameof(discoveryPath));
            }

            var members = new List<ParsedDiscoveryPathMember>();

            var tokens = discoveryPath.Split(Separator);
            // Two tokens give Start and End joined directly, so IT.id = RT.id with default
            // properties. A trailing '/' leaves an empty last token, which fails the End regex and
            // throws.
            if (tokens.Length > 1)
            {
                for (int i = 0; i < tokens.Length; i++)
                {
                    ChainMemberPosition position = (i == 0) ? ChainMemberPosition.Start : (i == tokens.Length - 1) ? ChainMemberPosition.End : ChainMemberPosition.Middle;
                    members.Add(new ParsedDiscoveryPathMember(tokens[i], position, i, rootType, indexedType, cacheItemType, cacheProperties));
                }
            }
            else
            {
                if (tokens[0] != ReservedRoot)
                {
                    throw new DiscoveryPathParsingException($"If DiscoveryPath contains only one part it must be \"{ReservedRoot}\".");
                }

                // The two types must be the same instance, not just equal; on success the method
                // returns an empty list.
                if (!ReferenceEquals(rootType, indexedType))
                {
                    throw new DiscoveryPathParsingException($"If DiscoveryPath == \"{ReservedRoot}\" then RootType should be equal to IndexedType.");
                }

                // NOTE! do nothing if path is \"@root\" -- empty members list
            }

            return members;
        }

        /// <summary>
        /// Renders "(ToRootProperty)Name(ToIndexedProperty)", leaving out an empty side, so Start
        /// shows no left part and End no right part.
        /// </summary>
        public override string ToString()
        {
            string result = string.Empty;
            if (!string.IsNullOrEmpty(ToRootProperty))
            {
                result += $"({ToRootProperty})";
            }

            result += ItemType.Name;

            if (!string.IsNullOrEmpty(ToIndexedProperty))
            {
                result += $"({ToIndexedProperty})";
            }

            return result;
        }

        internal string GetJoinString(IInnovatorDatabase database, ParsedDiscoveryPathMember previous)
        {
            // Example for the first Middle member: "INNER JOIN <table> T1 ON T1.source_id =
            // RT.id". Property names are also passed through database.GetTableName before they are
            // used as column names.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "      INNER JOIN {0} {1} ON {1}.{2} = {3}.{4}", database.GetTableName(ItemType), TableAlias, database.GetTableName(ToRootProperty), previous.TableAlias, database.GetTableName(previous.ToIndexedProperty));
        }

        public bool IsMiddleRelationship()
        {
            // True only for a Middle member whose properties are exactly source_id and related_id,
            // whether written out or defaulted, compared case-sensitively; GetChildItemsQuery uses
            // it to add its modified-after-indexed condition.
            if (Position == ChainMemberPosition.Middle && ToRootProperty == PropertySourceId && ToIndexedProperty == PropertyRelatedId)
            {
                return true;
            }

            return false;
        }
    }
}
#pragma warning restore SA1649 // FileNamesMustMatchTypeName
