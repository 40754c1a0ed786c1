/*
 * Reads requirement lists from nested object lists and evaluates them. RequirementsParser turns
 * each entry of the form [entity, operator, operand, extra] into a Requirement. RequirementsHelper
 * then checks a Requirement against a current value, picking integer comparison or
 * string-collection membership from the token's place in the enum. It also pulls derived values,
 * such as level, episode and hero weight bounds, out of a requirement list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Requirements
{
    public static class RequirementsHelper
    {
        /// <summary>
        /// Inclusive range test on the enum's underlying values, so the result depends on the
        /// declaration order of Requirement.Token.
        /// </summary>
        public static bool tokenInRange(Requirement.Token token, Requirement.Token from, Requirement.Token to)
        {
            return (token >= from && token <= to);
        }

        /// <summary>
        /// Any token whose enum value lies from Less through Add, inclusive, counts as an integer
        /// comparison.
        /// </summary>
        public static bool isEqualityToken(Requirement.Token token)
        {
            return tokenInRange(token, Requirement.Token.Less, Requirement.Token.Add);
        }

        /// <summary>
        /// Any token whose enum value lies from Has through Or, inclusive, counts as a
        /// string-collection test.
        /// </summary>
        public static bool isCollectionToken(Requirement.Token token)
        {
            return tokenInRange(token, Requirement.Token.Has, Requirement.Token.Or);
        }

        /// <summary>
        /// The caller must pass a boxed int for comparison tokens and a List&lt;string&gt; for
        /// collection tokens. The int cast throws on any other type. A token outside both ranges
        /// returns false.
        /// </summary>
        public static bool checkRequirement(Requirement req, object currentValue)
        {
            bool result = false;

            if (isEqualityToken(req.token))
            {
                result = checkEqualityRequirement(req, (int)currentValue);
            }

            if (isCollectionToken(req.token))
            {
                result = checkCollectionRequirement(req, currentValue as List<string>);
            }

            return result;
        }

        private static bool checkEqualityRequirement(Requirement req, int currentValue)
        {
            bool result = false;
            // The requirement's value is the right-hand side, so Less with value 5 passes for a
            // current value of 4 and fails for 5.
            var targetValue = req.value;

            // A token that has no case here, such as Add, leaves the result false.
            switch (req.token)
            {
                case Requirement.Token.Less:
                    result = currentValue < targetValue;
                    break;

                case Requirement.Token.LessEqual:
                    result = currentValue <= targetValue;
                    break;

                case Requirement.Token.Equal:
                    result = currentValue == targetValue;
                    break;

                case Requirement.Token.NotEqual:
                    result = currentValue != targetValue;
                    break;

                case Requirement.Token.More:
                    result = currentValue > targetValue;
                    break;

                case Requirement.Token.MoreEqual:
                    result = currentValue >= targetValue;
                    break;
            }

            return result;
        }

        private static bool checkCollectionRequirement(Requirement req, List<string> values)
        {
            bool result = false;
           
            // Only And and Or are evaluated; any other token returns false. And needs every item
            // to be present in values, and Or needs at least one of them.
            switch (req.token)
            {
                case Requirement.Token.And:
                    result = true;
                    for (var i = 0; i < req.items.Count; ++i)
                        if (!values.Contains(req.items[i]))
                            result = false;
                    break;

                case Requirement.Token.Or:
                    result = false;
                    for (var i = 0; i < req.items.Count; ++i)
                        if (values.Contains(req.items[i]))
                            result = true;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Returns the level a requirement list implies, or 0 when the list is null or has no level
        /// entry. A strict "&gt;" bound is turned into the lowest level that meets it, so level
        /// &gt; 4 gives 5. Every other operator returns the stored value unchanged.
        /// </summary>
        public static int level(this List<Requirement> requirements)
        {
            if (requirements == null)
                return 0;

            var levelReq = requirements.Find((item) => { return item.entity == Requirement.Entity.level; });
            if (levelReq == null)
                return 0;

            if (levelReq.token == Requirement.Token.More)
                return levelReq.value + 1;

            return levelReq.value;
        }

        /// <summary>
        /// Returns the first item of the first episode_complete requirement, or null when there is
        /// none.
        /// </summary>
        public static string episodeComplete(this List<Requirement> requirements)
        {
            var episodeReq = requirements.Find((item) => { return item.entity == Requirement.Entity.episode_complete; });
            if (episodeReq == null)
                return null;

            return episodeReq.items[0];
        }

        /// <summary>
        /// Builds a [lower, upper] pair from total_hero_weight requirements, with 0 for a bound
        /// that is not given. A single "&gt;=" or "&gt;" entry of 10 gives {10, 0}, and any other
        /// single entry of 10 gives {0, 10}. With two or more entries, the first two are taken in
        /// list order as lower and upper, whatever their operators. Unlike level(), "&gt;" is not
        /// raised by one here.
        /// </summary>
        public static int[] totalHeroWeight(this List<Requirement> requirements)
        {
            var weightRequirements = requirements.FindAll((item) => { return item.entity == Requirement.Entity.total_hero_weight; });
            if (weightRequirements == null)
                return null;

            var result = new int[2];

            if (weightRequirements.Count == 1)
            {
                var rtoken = weightRequirements[0].token;
                if (rtoken == Requirement.Token.MoreEqual || rtoken == Requirement.Token.More)
                {
                    result[0] = weightRequirements[0].value;
                }
                else
                {
                    result[1] = weightRequirements[0].value;
                }
            }
            else if (weightRequirements.Count != 0)
            {
                result[0] = weightRequirements[0].value;
                result[1] = weightRequirements[1].value;
            }

            return result;
        }

        /// <summary>
        /// Returns only the lower bound from totalHeroWeight, or 0.
        /// </summary>
        public static int totalHeroWeightSimple(this List<Requirement> requirements)
        {
            var req = requirements.totalHeroWeight();
            return (req != null && req.Length > 0)? req[0] : 0;
        }
    }

    public class RequirementsParser : Common.ICustomParser
    {
        /// <summary>
        /// Each element is cast with "as", so an element that is not a List&lt;object&gt; is passed
        /// on as null.
        /// </summary>
        public object parse(object data)
        {
            if (data is List<object>)
            {
                var list = new List<List<object>>(); ;
                foreach (var item in (data as List<object>))
                {
                    list.Add(item as List<object>);
                }
                return parseList(list);
            }
            return null;
        }

        /// <summary>
        /// The output keeps one slot per source entry. Entries that parse returns null for stay in
        /// the list as null.
        /// </summary>
        public static List<Requirement> parseList(List<List<object>> sourceList)
        {
            List<Requirement> requirements = new List<Requirement>();
            foreach (var item in sourceList)
            {
                requirements.Add(parse(item));
            }

            return requirements;
        }

        /// <summary>
        /// Parses one entry: the entity name comes first, then the operator string, then the
        /// operand. For example, ["level", "&gt;", 4] gives entity level, token More and value 4.
        /// An empty entry or an unrecognised operator returns null, and an entry with only an
        /// entity returns the Requirement with its token and value left unset.
        /// </summary>
        public static Requirement parse(List<object> source)
        {
            if (source.Count == 0)
                return null;

            var requirement = new Requirement();
            // Enum.Parse throws if the string is not an Entity name.
            requirement.entity = (Requirement.Entity)System.Enum.Parse(typeof(Requirement.Entity), (string)source[0]);
            if (source.Count == 1)
                return requirement;

            var token = parseToken((string)source[1]);
            if (token == Requirement.Token.Unknown)
                return null;
            requirement.token = token;
            if (RequirementsHelper.isEqualityToken(token))
            {
                // A comparison operand takes one of three forms. A list of names takes its value
                // from the fourth element or 0. A single name takes a value from the fourth
                // element only if it is an int. A bare number becomes the value with no items.
                var valuesList = source[2] as List<object>;
                if(valuesList != null)
                {
                    requirement.items = valuesList.ConvertAll(x => x.ToString());
                    requirement.value = (source.Count > 3 ? (int)source[3] : 0);
                }

                var valuesString = source[2] as string;
                if(valuesString != null)
                {
                    requirement.items = new List<string>() { valuesString };
                    if (source.Count > 3 && source[3] is int)
                        requirement.value = (int)source[3];
                }

                if(valuesList == null && valuesString == null)
                    requirement.value = (int)source[2];
            }
            else if (RequirementsHelper.isCollectionToken(token))
            {
                // A collection operand is either one name or a list. The list may mix plain names,
                // [a, b] pairs and [name, operator, number] triples.
                requirement.items = new List<string>();
                var stringValue = source[2];
                if (stringValue is string)
                {
                    requirement.items.Add(stringValue as string);
                }

                else if (stringValue is List<object>)
                {
                    var collection = stringValue as List<object>;
                    for (var i = 0; i < collection.Count; ++i)
                    {
                        if (collection[i] is List<object>)
                        {
                            var sublist = collection[i] as List<object>;
                            if(sublist.Count == 3)
                            {
                                // A three-element sublist replaces the items collected so far, the
                                // token and the value. The last such triple in the list wins.
                                requirement.items = new List<string>() { sublist[0] as string };
                                requirement.token = parseToken(sublist[1] as string);
                                requirement.value = (int)sublist[2];
                            }
                            if (sublist.Count == 2)
                            {
                                requirement.items = requirement.items ?? new List<string>();
                                // A two-element sublist is stored as one dotted name, so ["ship",
                                // "frigate"] becomes "ship.frigate".
                                requirement.items.Add(string.Format("{0}.{1}", sublist[0] as string, sublist[1] as string));
                            }
                        }
                        else
                        {
                            requirement.items.Add(collection[i] as string);
                        }
                    }
                }

                // The optional fourth element is read through its string form. If it does not
                // parse, TryParse sets the value to 0.
                if (source.Count > 3 && source[3] != null)
                {
                    int sum = 0;
                    int.TryParse(source[3].ToString(), out sum);
                    requirement.value = sum;
                }
            }
            return requirement;
        }

        /// <summary>
        /// Maps the operator strings used in the data to tokens. There is no mapping to NotEqual,
        /// and any unlisted string gives Unknown.
        /// </summary>
        private static Requirement.Token parseToken(string token)
        {
            switch (token)
            {
                case "<":
                    return Requirement.Token.Less;
                case "<=":
                    return Requirement.Token.LessEqual;
                case "=":
                    return Requirement.Token.Equal;
                case ">":
                    return Requirement.Token.More;
                case ">=":
                    return Requirement.Token.MoreEqual;
                case "has":
                    return Requirement.Token.Has;
                case "one_of":
                    return Requirement.Token.OneOf;
                case "all":
                    return Requirement.Token.All;
                case "&&":
                    return Requirement.Token.And;
                case "||":
                    return Requirement.Token.Or;
                case "+":
                    return Requirement.Token.Add;
                default:
                    return Requirement.Token.Unknown;
            }
        }
    }
}
