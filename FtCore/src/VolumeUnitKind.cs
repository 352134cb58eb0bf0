namespace FtCore
{
    /// <summary>
    /// 容量单位
    /// </summary>
    public enum VolumeUnitKind
    {
        L,
        M,
        T,
        USG
    }
}
