/*
 * Data-free marker attribute, allowed on properties only.
 */
using System;

namespace Zenlelin.Domain.Core.Common.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class DatabaseIgnore : Attribute
    {
    }
}
