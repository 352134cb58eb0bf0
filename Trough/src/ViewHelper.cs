/*
 * Turns numeric codes into the display labels and unit text that views show: component kinds,
 * timing operations, flow units and volume units. Each method switches on its int argument against
 * constants from FtData or the FtCore unit enums. Any code with no matching case gives the empty
 * string. The methods share no state, so they can be called in any order.
 */
using FtCore ;

namespace Trough
{
    /// <summary>
    /// 视图助手
    /// </summary>
    public class ViewHelper
    {
        /// <summary>
        /// 获取组件类型
        /// </summary>
        /// <param name="kind">组件类型</param>
        /// <returns>组件类型</returns>
        public static string GetComKind( int kind )
        {
            // Other values match no case and yield an empty string, so callers get a blank label
            // rather than an exception.
            string _Result = string.Empty ;
            // The case labels must be compile-time constants, so the ComData kinds are constant
            // ints. If two of them had the same value, the switch would not compile.
            switch ( kind )
            {
                case FtData.ComData.KIND_CTRL :
                    _Result = "控制" ;
                    break ;
                case FtData.ComData.KIND_SIGNAL :
                    _Result = "信号" ;
                    break ;
                case FtData.ComData.KIND_SUB :
                    _Result = "辅控" ;
                    break ;
            }

            return _Result ;
        }

        /// <summary>
        /// 获取操作名称
        /// </summary>
        /// <param name="operation">操作</param>
        /// <returns>操作名称</returns>
        public static string GetTimingOperation( int operation )
        {
            // Only feed and water have labels; any other operation code returns an empty string.
            string _Result = string.Empty ;
            // The OPERATION_FEED and OPERATION_WATER constants must differ for the same reason: a
            // duplicate case value is a compile error.
            switch ( operation )
            {
                case FtData.TimingData.OPERATION_FEED :
                    _Result = "喂料" ;
                    break ;
                case FtData.TimingData.OPERATION_WATER :
                    _Result = "喂水" ;
                    break ;
            }

            return _Result ;
        }

        /// <summary>
        /// 获取流量单位
        /// </summary>
        /// <param name="kind">流量类型</param>
        /// <returns>流量类型</returns>
        public static string GetFlowUnit( int kind )
        {
            string _Result = string.Empty ;
            // The raw int is compared against each FlowUnitKind member cast to int. Each label
            // pairs a volume symbol with a time letter in the same order as the member name. For
            // example, (int)FlowUnitKind.T_M gives "T/M", and a value outside the enum gives "".
            switch ( kind )
            {
                case ( int )FlowUnitKind.L_S :
                    _Result = "L/S" ;
                    break ;
                case ( int )FlowUnitKind.L_M :
                    _Result = "L/M" ;
                    break ;
                case ( int )FlowUnitKind.L_H :
                    _Result = "L/H" ;
                    break ;
                case ( int )FlowUnitKind.M_S :
                    // The M members are written with a superscript three, so these labels are not
                    // plain ASCII text.
                    _Result = "M³/S" ;
                    break ;
                case ( int )FlowUnitKind.M_M :
                    _Result = "M³/M" ;
                    break ;
                case ( int )FlowUnitKind.M_H :
                    _Result = "M³/H" ;
                    break ;
                case ( int )FlowUnitKind.T_S :
                    _Result = "T/S" ;
                    break ;
                case ( int )FlowUnitKind.T_M :
                    _Result = "T/M" ;
                    break ;
                case ( int )FlowUnitKind.T_H :
                    _Result = "T/H" ;
                    break ;
                case ( int )FlowUnitKind.GPS :
                    _Result = "GPS" ;
                    break ;
                case ( int )FlowUnitKind.GPM :
                    _Result = "GPM" ;
                    break ;
                case ( int )FlowUnitKind.GPH :
                    _Result = "GPH" ;
                    break ;
            }

            return _Result ;
        }

        /// <summary>
        /// 获取容量单位
        /// </summary>
        /// <param name="kind">容量单位</param>
        /// <returns>容量单位</returns>
        public static string GetVolumeUnit( int kind )
        {
            string _Result = string.Empty ;
            // Here the int is cast to VolumeUnitKind once, instead of casting each member. This
            // cast never throws, so an undefined value such as -1 simply matches no case.
            switch ( (VolumeUnitKind)kind )
            {
                case VolumeUnitKind.L :
                    _Result = "L" ;
                    break ;
                case VolumeUnitKind.M :
                    // M becomes "M³", the same symbol used for the volume part of the M³ flow
                    // labels in GetFlowUnit.
                    _Result = "M³" ;
                    break ;
                case VolumeUnitKind.T :
                    _Result = "T" ;
                    break ;
                case VolumeUnitKind.USG :
                    _Result = "USG" ;
                    break ;
            }

            return _Result ;
        }
    }
}
