using System;

namespace P10PCUpdate
{
    /// <summary>
    /// launcher的版本信息
    /// </summary>
    public class VersionInfo
    {
        /// <summary>
        ///  渠道id
        /// </summary>
        public int ChannelId;

        /// <summary>
        /// Publishing type of this launcher build, set alongside ChannelId and LanguageType.
        /// </summary>
        public EPublishType PublishType;

        /// <summary>
        ///   语言包类型：enmLanguageType
        /// </summary>
        public ELanguageType LanguageType;

        /// <summary>
        /// 版本库地址
        /// </summary>
        public String VersionUrl;

        /// <summary>
        /// 版本号
        /// </summary>
        public String VersionNumber;

        /// <summary>
        /// 公司名
        /// </summary>
        public String CompanyName;

        /// <summary>
        /// 产品名称
        /// </summary>
        public String ProductName;

        /// <summary>
        /// cps上报地址
        /// </summary>
        public String BossUrl;

        /// <summary>
        /// 启动器启动界面背景文件名
        /// </summary>
        public String LaunchBgName;

        /// <summary>
        /// 是否为新玩家，1是，0否
        /// </summary>
        public int IsFirst;
        /// <summary>
        /// Launch版本号，用于Launch更新
        /// </summary>
        public String LaunchVer;

        /// <summary>
        /// Launch新路径
        /// </summary>
        public String NewLaunchPath;
    }

    /// <summary>
    /// 日志上报
    /// </summary>
    public class ReportLog
    {
        /// <summary>
        /// 事件name
        /// </summary>
        public string @event { get; set; }

        /// <summary>
        /// 日志类型
        /// </summary>
        public int logtype { get; set; }

        /// <summary>
        /// 日志输出
        /// </summary>
        public string loginfo { get; set; }

        /// <summary>
        /// id
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 上报时间(秒)
        /// </summary>
        public int time { get; set; }

        /// <summary>
        /// launcher版本
        /// </summary>
        public string version { get; set; }

        /// <summary>
        /// 是否首次启动
        /// </summary>
        public bool is_frist_boot { get; set; }

        /// <summary>
        /// 生产厂商
        /// </summary>
        public string manufacturer { get; set; }

        /// <summary>
        /// 型号
        /// </summary>
        public string model { get; set; }

        /// <summary>
        /// 操作系统
        /// </summary>
        public string os { get; set; }

        /// <summary>
        /// 运营商
        /// </summary>
        public string @operator { get; set; }

        /// <summary>
        /// 网络类型
        /// </summary>
        public string network_type { get; set; }

        /// <summary>
        /// 设备ID
        /// </summary>
        public string device_id { get; set; }
    }

    /// <summary>
    /// One language option as filled in on the cps back end; property names stay lower case so they
    /// match its field names.
    /// </summary>
    public class CpsLanguageSettingConfig
    {
        /// <summary>
        /// cps后台填的client_label字段
        /// </summary>
        public string client_label { get; set; }

        /// <summary>
        /// cps后台填的value字段
        /// </summary>
        public int value { get; set; }

        /// <summary>
        /// cps后台填的sort字段
        /// </summary>
        public int sort { get; set; }
    }
}
