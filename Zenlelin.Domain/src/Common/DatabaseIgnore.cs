/*
 * Property-only marker attribute with no members; several entity properties carry it.
 */
using System;

namespace Zenlelin.Domain.Common
{
    [AttributeUsage(AttributeTargets.Property)]
    public class DatabaseIgnore : Attribute
    {
    }
}
