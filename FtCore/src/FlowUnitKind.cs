/*
 * Lists the flow meter unit codes, numbered from zero in declaration order.
 */
namespace FtCore
{
    /// <summary>
    /// 流量计单位代码
    /// </summary>
    public enum FlowUnitKind
    {
        L_S,
        L_M,
        L_H,
        M_S,
        M_M,
        M_H,
        T_S,
        T_M,
        T_H,
        GPS,
        GPM,
        GPH
    }
}
