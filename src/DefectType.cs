namespace NormeDor.Chip
{
    /// <summary>
    /// Values 0 to 28 are each used exactly once, plus Other at 1000. Declaration order is not
    /// numeric order, because explicit values (11, 13, 18, 19) jump around. An unnumbered member
    /// takes the previous value plus one, so an entry added or moved without its own value can
    /// collide with an existing one. Example: an entry inserted after OK would become 13, the same
    /// as FaLiang. Numbers may be stored or exchanged, so existing values must not change.
    /// </summary>
    public enum DefectType:int
    {
        /// <summary>
        /// 爆点
        /// </summary>
        BaoDia=0,

        /// <summary>
        /// DBR异常
        /// </summary>
        DBRYiChang,

        /// <summary>
        /// 电极不亮N
        /// </summary>
        DianJiBuLiangN,

        /// <summary>
        /// 电极不亮P
        /// </summary>
        DianJiBuLiangP,

        /// <summary>
        /// 电极划伤N
        /// </summary>
        DianJiHuaShangN,

        /// <summary>
        /// 电极划伤P
        /// </summary>
        DianJiHuaShangP,

        /// <summary>
        /// 电极全壮
        /// </summary>
        DianJiQuanZhuang,

        /// <summary>
        /// 电极脱落
        /// </summary>
        DianJiTuoLuo,

        /// <summary>
        /// 多金
        /// </summary>
        DuoJin,

        /// <summary>
        /// 发光区不亮
        /// </summary>
        FaGuangQuBuLiang,

        /// <summary>
        /// 发光区划伤
        /// </summary>
        FaGuangQuHuaShang,

        /// <summary>
        /// 发亮
        /// </summary>
        FaLiang = 13,

        /// <summary>
        /// Finger不亮
        /// </summary>
        FingerBuLiang,

        /// <summary>
        /// Finger断开
        /// </summary>
        FingerDuanKai,

        /// <summary>
        /// Finger划伤
        /// </summary>
        FingerHuaShang,

        /// <summary>
        /// ITO不亮
        /// </summary>
        ITOBuLiang,

        /// <summary>
        /// Mark点
        /// </summary>
        MarkDian = 11,

        /// <summary>
        /// OK
        /// </summary>
        OK,

        /// <summary>
        /// 切割不亮
        /// </summary>
        QieGeBuLiang = 19,

        /// <summary>
        /// 全壮不亮
        /// </summary>
        QuanZhuangBuLiang,

        /// <summary>
        /// RIE不亮
        /// </summary>
        RIEBuLiang,

        /// <summary>
        /// SiO2脱落
        /// </summary>
        SiO2TuoLuo,

        /// <summary>
        /// 算法切割
        /// </summary>
        SuanFaQieGe,

        /// <summary>
        /// 外延异常
        /// </summary>
        WaiYanYiChang,

        /// <summary>
        /// 压伤
        /// </summary>
        YaShang,

        /// <summary>
        /// 异物
        /// </summary>
        YiWu,

        /// <summary>
        /// Z1 PVC残留
        /// </summary>
        Z1PVCanLiu,

        /// <summary>
        /// Z2 Mesah不亮
        /// </summary>
        Z2MesaBuLiang,

        /// <summary>
        /// 双爆
        /// </summary>
        ShuangBao = 18,
    

        /// <summary>
        /// Kept far above 28 so new categories can be numbered without reaching it.
        /// </summary>
        Other=1000,
    }
}
