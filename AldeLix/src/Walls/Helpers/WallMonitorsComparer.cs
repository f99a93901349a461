/*
 * Orders WallMonitor objects field by field, and the first field that differs decides the result.
 * A null reference-typed field sorts before a non-null one. Nullable values go through
 * Nullable.Compare, which places null before any value. When a field is equal, or both sides are
 * null, the comparison moves on to the next field. Zero is returned only when every listed field
 * matches.
 */
using System;
using System.Collections.Generic;
using Zenlelin.Common.Domain.Models.WallsModels;

namespace AldeLix.Walls.Helpers
{
    /// <summary>
    /// Deriving from Comparer&lt;WallMonitor&gt; lets an instance be passed wherever an
    /// IComparer&lt;WallMonitor&gt; or a Comparer is expected, such as List.Sort.
    /// </summary>
    public class WallMonitorsComparer : Comparer<WallMonitor>
    {
        /// <summary>
        /// Priority runs from DisplayText, Angle and Brightness down to TopPosition and WallIndex.
        /// For example, two monitors with equal DisplayText but Angle 0 and 90 are ordered by Angle
        /// alone, whatever their Row or Width.
        /// </summary>
        public override int Compare(WallMonitor x, WallMonitor y)
        {
            if (x == null)
            {
                // A null x is placed after y, so null entries collect at the end of a sorted list.
                return 1;
            }
            else if (y == null)
            {
                return -1;
            }
            else if (x.DisplayText == null && y.DisplayText != null)
            {
                // A missing DisplayText sorts first. If both sides are missing, no text comparison
                // is made and Angle decides next.
                return -1;
            }
            else if (y.DisplayText == null && x.DisplayText != null)
            {
                return 1;
            }
            else if (x.DisplayText != null && y.DisplayText != null && x.DisplayText.CompareTo(y.DisplayText) != 0)
            {
                // Only reached when both texts are present and differ. The result is the text
                // type's own CompareTo result.
                return x.DisplayText.CompareTo(y.DisplayText);
            }
            else if (Nullable.Compare(x.Angle, y.Angle) != 0)
            {
                // Nullable.Compare puts a null Angle before 0, and 0 before 90.
                return Nullable.Compare(x.Angle, y.Angle);
            }
            else if (Nullable.Compare(x.Brightness, y.Brightness) != 0)
            {
                return Nullable.Compare(x.Brightness, y.Brightness);
            }
            else if (x.ClientIP == null && y.ClientIP != null)
            {
                // ClientIP follows the same rule as DisplayText: null first, then its own
                // CompareTo when both are present.
                return -1;
            }
            else if (y.ClientIP == null && x.ClientIP != null)
            {
                return 1;
            }
            else if (x.ClientIP != null && y.ClientIP != null && x.ClientIP.CompareTo(y.ClientIP) != 0)
            {
                return x.ClientIP.CompareTo(y.ClientIP);
            }
            else if (Nullable.Compare(x.Column, y.Column) != 0)
            {
                return Nullable.Compare(x.Column, y.Column);
            }
            else if (Nullable.Compare(x.CompressionQuality, y.CompressionQuality) != 0)
            {
                return Nullable.Compare(x.CompressionQuality, y.CompressionQuality);
            }
            else if (Nullable.Compare(x.CompressionSubSampling, y.CompressionSubSampling) != 0)
            {
                return Nullable.Compare(x.CompressionSubSampling, y.CompressionSubSampling);
            }
            else if (Nullable.Compare(x.Contrast, y.Contrast) != 0)
            {
                return Nullable.Compare(x.Contrast, y.Contrast);
            }
            else if (x.FunctionType.CompareTo(y.FunctionType) != 0)
            {
                // FunctionType is compared directly, with no null check.
                return x.FunctionType.CompareTo(y.FunctionType);
            }
            else if (Nullable.Compare(x.GroupId, y.GroupId) != 0)
            {
                return Nullable.Compare(x.GroupId, y.GroupId);
            }
            else if (Nullable.Compare(x.Height, y.Height) != 0)
            {
                return Nullable.Compare(x.Height, y.Height);
            }
            else if (Nullable.Compare(x.Width, y.Width) != 0)
            {
                return Nullable.Compare(x.Width, y.Width);
            }
            else if (x.IdMappingValue == null && y.IdMappingValue != null)
            {
                // IdMappingValue gets the same null-first handling as the other reference fields.
                return -1;
            }
            else if (y.IdMappingValue == null && x.IdMappingValue != null)
            {
                return 1;
            }
            else if (x.IdMappingValue != null && y.IdMappingValue != null && x.IdMappingValue.CompareTo(y.IdMappingValue) != 0)
            {
                return x.IdMappingValue.CompareTo(y.IdMappingValue);
            }
            else if (x.IsActive.CompareTo(y.IsActive) != 0)
            {
                // IsActive and IsRotated are compared by their own CompareTo, with no null
                // handling.
                return x.IsActive.CompareTo(y.IsActive);
            }
            else if (x.IsRotated.CompareTo(y.IsRotated) != 0)
            {
                return x.IsRotated.CompareTo(y.IsRotated);
            }
            else if (Nullable.Compare(x.LeftPosition, y.LeftPosition) != 0)
            {
                return Nullable.Compare(x.LeftPosition, y.LeftPosition);
            }
            else if (x.LockedCoordinates == null && y.LockedCoordinates != null)
            {
                // A monitor without LockedCoordinates sorts before one that has them. When both
                // lack them, the four checks below are all skipped.
                return -1;
            }
            else if (y.LockedCoordinates == null && x.LockedCoordinates != null)
            {
                return 1;
            }
            else if (x.LockedCoordinates != null && y.LockedCoordinates != null && x.LockedCoordinates.MonitorGroupId.CompareTo(y.LockedCoordinates.MonitorGroupId) != 0)
            {
                // The locked coordinates are compared in the order MonitorGroupId, MonitorHandler,
                // TopPoint, then LeftPoint, and only when both sides have them.
                return x.LockedCoordinates.MonitorGroupId.CompareTo(y.LockedCoordinates.MonitorGroupId);
            }
            else if (x.LockedCoordinates != null && y.LockedCoordinates != null && x.LockedCoordinates.MonitorHandler.CompareTo(y.LockedCoordinates?.MonitorHandler) != 0)
            {
                return x.LockedCoordinates.MonitorHandler.CompareTo(y.LockedCoordinates.MonitorHandler);
            }
            else if (x.LockedCoordinates != null && y.LockedCoordinates != null && x.LockedCoordinates.TopPoint.CompareTo(y.LockedCoordinates.TopPoint) != 0)
            {
                return x.LockedCoordinates.TopPoint.CompareTo(y.LockedCoordinates.TopPoint);
            }
            else if (x.LockedCoordinates != null && y.LockedCoordinates != null && x.LockedCoordinates.LeftPoint.CompareTo(y.LockedCoordinates.LeftPoint) != 0)
            {
                return x.LockedCoordinates.LeftPoint.CompareTo(y.LockedCoordinates.LeftPoint);
            }
            else if (x.MonitorGroupId.CompareTo(y.MonitorGroupId) != 0)
            {
                // The monitor's own MonitorGroupId is a separate field from the one inside
                // LockedCoordinates and is compared only after all the locked coordinates match.
                return x.MonitorGroupId.CompareTo(y.MonitorGroupId);
            }
            else if (x.MonitorHandler == null && y.MonitorHandler != null)
            {
                return -1;
            }
            else if (y.MonitorHandler == null && x.MonitorHandler != null)
            {
                return 1;
            }
            else if (x.MonitorHandler != null && y.MonitorHandler != null && x.MonitorHandler.CompareTo(y.MonitorHandler) != 0)
            {
                // MonitorHandler is null-first like the other reference fields, then ordered by
                // its own CompareTo.
                return x.MonitorHandler.CompareTo(y.MonitorHandler);
            }
            else if (Nullable.Compare(x.MonitorIndex, y.MonitorIndex) != 0)
            {
                return Nullable.Compare(x.MonitorIndex, y.MonitorIndex);
            }
            else if (Nullable.Compare(x.Row, y.Row) != 0)
            {
                return Nullable.Compare(x.Row, y.Row);
            }
            else if (x.ScreenName == null && y.ScreenName != null)
            {
                return -1;
            }
            else if (y.ScreenName == null && x.ScreenName != null)
            {
                return 1;
            }
            else if (x.ScreenName != null && y.ScreenName != null && x.ScreenName.CompareTo(y.ScreenName) != 0)
            {
                // ScreenName is the last reference-typed field. Only TopPosition and WallIndex
                // remain after it.
                return x.ScreenName.CompareTo(y.ScreenName);
            }
            else if (Nullable.Compare(x.TopPosition, y.TopPosition) != 0)
            {
                return Nullable.Compare(x.TopPosition, y.TopPosition);
            }
            else if (Nullable.Compare(x.WallIndex, y.WallIndex) != 0)
            {
                return Nullable.Compare(x.WallIndex, y.WallIndex);
            }

            // Both monitors match on every compared field, or are null in the same places, so
            // sorting treats them as equal.
            return 0;
        }
    }
}
