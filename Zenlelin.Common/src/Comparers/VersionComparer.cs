/*
 * Orders System.Version values, putting null below any non-null version and comparing Major,
 * Minor, Build and Revision in that order until one part differs. For every part after Major, the
 * values -1 (an undefined part) and 0 count as the same. When two parts differ only in that way,
 * the comparison ends there as equal and the later parts are never examined.
 */
using System;
using System.Collections.Generic;

namespace Zenlelin.Common.Comparers
{
    public class VersionComparer : System.Collections.Generic.IComparer<System.Version>
    {
        /// <summary>
        /// Returns 1 when x sorts after y, -1 when it sorts before and 0 when the two count as
        /// equal.
        /// </summary>
        public int Compare(System.Version x, System.Version y)
        {
            var returnValue = 0;

            // Version overloads != to compare by value, so equal versions and two nulls skip
            // everything and return 0.
            if (x != y)
            {
                if ((x != null) && (y == null))
                {
                    returnValue = 1;
                }
                else if ((x == null) && (y != null))
                {
                    returnValue = -1;
                }

                // Once either side is null the result is already set above. Returning here keeps
                // the part comparisons below from dereferencing null.
                if ((x == null) || (y == null))
                {
                    return returnValue;
                }

                // Major has no -1/0 rule: any difference decides the order at once.
                if (x.Major != y.Major)
                {
                    if (x.Major > y.Major)
                    {
                        returnValue = 1;
                    }
                    else
                    {
                        returnValue = -1;
                    }

                    return returnValue;
                }
                else
                {
                    if (x.Minor != y.Minor)
                    {
                        // Minor is only ordered if at least one side is something other than -1 or
                        // 0. Otherwise returnValue stays 0 and the method returns without looking
                        // at Build or Revision.
                        if (((x.Minor != -1) && (x.Minor != 0)) ||
                            ((y.Minor != -1) && (y.Minor != 0)))
                        {
                            if (x.Minor > y.Minor)
                            {
                                returnValue = 1;
                            }
                            else
                            {
                                returnValue = -1;
                            }
                        }

                        return returnValue;
                    }
                    else
                    {
                        if (x.Build != y.Build)
                        {
                            if (((x.Build != -1) && (x.Build != 0)) ||
                                ((y.Build != -1) && (y.Build != 0)))
                            {
                                if (x.Build > y.Build)
                                {
                                    returnValue = 1;
                                }
                                else
                                {
                                    returnValue = -1;
                                }
                            }

                            return returnValue;
                        }
                        else
                        {
                            if (x.Revision != y.Revision)
                            {
                                if (((x.Revision != -1) && (x.Revision != 0)) ||
                                    ((y.Revision != -1) && (y.Revision != 0)))
                                {
                                    if (x.Revision > y.Revision)
                                    {
                                        returnValue = 1;
                                    }
                                    else
                                    {
                                        returnValue = -1;
                                    }
                                }

                                return returnValue;
                            }
                            else
                            {
                                return returnValue;
                            }
                        }
                    }
                }
            }

            return returnValue;
        }
    }
}
