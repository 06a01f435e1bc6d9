/*
 * Builds the plugin's release history once, on the first read of Versions, as an ordered list of
 * VersionInfo entries with change notes, then numbers each entry by its position. AppInfo treats
 * the first entry as the earliest release and the last as the current one, so list order, not the
 * version text, decides which release is newest. The version strings are not in one format, for
 * example 1.00(测试版) beside 2.0.0912, and nothing here parses or sorts them.
 */
using PritaVio.Config.Model;
using System.Collections.Generic;

namespace PritaVio.Config
{
    /// <summary>
    /// Not static, but every member is static, so instances carry no state of their own.
    /// </summary>
    public class AppVersions
    {
        /// <summary>
        /// Stays null until the first read of Versions; afterwards that same List instance is
        /// returned, so an Add or Remove by any caller changes what AppInfo.VERSIONINFO and every
        /// later read see.
        /// </summary>
        private static List<VersionInfo> _versions;
        public static List<VersionInfo> Versions
        {
            get
            {
                if (_versions == null)
                {
                    _versions = new List<VersionInfo>();
                    // Only this first entry sets the three download properties; every later entry
                    // sets just Detials.
                    _versions.Add(new VersionInfo("1.00(测试版)", "2021-01-19", true)
                    {
                        DownloadDir = @"files/GarriNiaTools_V1.01.zip",
                        DownloadDirOnline = @"files/GarriNiaTools_V1.01_online.zip",
                        DownloadDirTools = "files/tools_V1.01",
                        Detials = new List<string>() { "精确的表格识别功能，快速识别AutoCAD表格并原样导出Excel文件", "商城采购清单无缝对接，AutoCAD料单一键采购" }
                    });
                    _versions.Add(new VersionInfo("1.1.0", "2021-01-21", false)
                    {
                        Detials = new List<string>()
                        {
                            "优化AutoCAD版本检测",
                            "优化采购清单对接接口",
                            "优化安装程序UI显示"
                        }
                    });
                    _versions.Add(new VersionInfo("1.1.01", "2021-01-22", false)
                    {
                        Detials = new List<string>
                        {
                            "优化安装是提示参数不能为空Bug",
                            "优化了更新检测程序"
                        }
                    });
                    _versions.Add(new VersionInfo("1.1.02", "2021-01-22", false)
                    {
                        Detials = new List<string>
                        {
                            "优化AutoCAD2012版本安装逻辑",
                            "优化AutoCAD2012菜单显示顺序",
                            "添加了错误日志文件",
                            "添加了AutoCAD百分号特殊字符替换"
                        }
                    });

                    // Its Detials is the nine notes of the three entries just above it plus one
                    // new line, so the accumulated changes are visible in this entry alone.
                    _versions.Add(new VersionInfo("1.1.03", "2021-01-25", true)
                    {
                        Detials = new List<string>
                        {
                            "优化AutoCAD版本检测",
                            "优化采购清单对接接口",
                            "优化安装程序UI显示",
                            "优化安装是提示参数不能为空Bug",
                            "优化了更新检测程序",
                            "优化AutoCAD2012版本安装逻辑",
                            "优化AutoCAD2012菜单显示顺序",
                            "添加了错误日志文件",
                            "添加了AutoCAD百分号特殊字符替换",
                            "修改菜单名称与软件名称相同"
                        }
                    });

                    _versions.Add(new VersionInfo("1.2.00", "2021-01-26", true)
                    {
                        Detials = new List<string>
                        {
                            "添加多版本支持，解决一台电脑多个版本冲突问题",
                            "解决非默认位置安装问题"
                        }
                    });

                    _versions.Add(new VersionInfo("1.2.01", "2021-01-27", false)
                    {
                        Detials = new List<string>
                        {
                            "网站更新操作帮助页面",
                            "插件添加操作帮助菜单"
                        }
                    });

                    // This entry and the next carry identical Detials: the first two lines are new
                    // and the last two repeat the previous entry's notes.
                    _versions.Add(new VersionInfo("1.2.02", "2021-01-28", false)
                    {
                        Detials = new List<string>
                        {
                            "优化了软件卸载逻辑，卸载时将卸载全部插件版本",
                            "帮助文档新增软件安装与卸载说明",
                            "网站更新操作帮助页面",
                            "插件添加操作帮助菜单"
                        }
                    });

                    _versions.Add(new VersionInfo("1.2.03", "2021-01-28", false)
                    {
                        Detials = new List<string>
                        {
                            "优化了软件卸载逻辑，卸载时将卸载全部插件版本",
                            "帮助文档新增软件安装与卸载说明",
                            "网站更新操作帮助页面",
                            "插件添加操作帮助菜单"
                        }
                    });

                    // Repeats the four notes of the two entries above and adds one more line.
                    _versions.Add(new VersionInfo("1.2.05", "2021-05-14", true)
                    {
                        Detials = new List<string>
                        {
                            "优化了软件卸载逻辑，卸载时将卸载全部插件版本",
                            "帮助文档新增软件安装与卸载说明",
                            "网站更新操作帮助页面",
                            "插件添加操作帮助菜单",
                            "修改了联系邮箱"
                        }
                    });

                    _versions.Add(new VersionInfo("1.2.20", "2021-05-20", true)
                    {
                        Detials = new List<string>
                        {
                            "根据用户使用反馈，优化了代码稳定性",
                            "增加了对 AutoCAD Mechanical 版本的支持",
                            "优化了操作系统非C盘时软件安装不正确问题"
                        }
                    });

                    _versions.Add(new VersionInfo("1.2.21", "2021-05-21", false)
                    {
                        Detials = new List<string>
                        {
                            "优化了表格单元格判断准确性",
                            "优化了块引用元素的解析",
                            "感谢各位网友在本插件的优化过程中提供的支持与帮助"
                        }
                    });

                    _versions.Add(new VersionInfo("1.2.22", "2021-05-22", true)
                    {
                        Detials = new List<string>
                        {
                            "优化了文本定位逻辑",
                            "优化了表格单元格生成逻辑",
                            "优化了块引用元素的解析",
                            "感谢各位用户在本插件的优化过程中提供的支持与帮助"
                        }
                    });

                    // Entries are appended in release order, so position and Index agree; this is
                    // the fourteenth entry and gets Index 14.
                    _versions.Add(new VersionInfo("2.0.0912", "2021-09-12", true)
                    {
                        Detials = new List<string>
                        {
                            "优化了控件加载时卡死问题",
                            "添加软件注册，杜绝盗版",
                            "添加表格导入功能，该功能为试用版如有错误及时反馈给我们"
                        }
                    });


                    _versions.Add(new VersionInfo("2.1.0", "2021-12-31", true)
                    {
                        Detials = new List<string>
                        {
                            "表格导出处理优化"
                        }
                    });
                    _versions.Add(new VersionInfo("2.1.1", "2022-03-02", true)
                    {
                        Detials = new List<string>
                        {
                            "界面文字和图标优化",
                            "软件更新和系统信息按钮点击报错优化",
                            "导出excel的格式优化"
                        }
                    });

                    // Detials may hold a single line; the trailing comma inside the collection
                    // initializer is allowed by C# and adds no element.
                    _versions.Add(new VersionInfo("2.1.2", "2022-06-28", true)
                    {
                        Detials = new List<string>
                        {
                            "兼容AutoCAD2023版本",
                        }
                    });

                    _versions.Add(new VersionInfo("2.3.1", "2023-02-09", true)
                    {
                        Detials = new List<string>
                        {
                            "支持手机号、密码授权认证安装cad插件",
                            "菜单添加“物料管理系统”入口",

                        }
                    });

                    _versions.Add(new VersionInfo("2.4.1", "2023-07-18", true)
                    {
                        Detials = new List<string>
                        {
                            "兼容AutoCAD2024版本",

                        }
                    });

                    _versions.Add(new VersionInfo("2.5.1", "2023-11-26", true)
                    {
                        Detials = new List<string>
                        {
                                 "添加定制化的bom导出、ribbon菜单图标更新"
                        }
                    });


                    // The current release, because it is appended last; a newer release goes after
                    // it and before the numbering loop.
                    _versions.Add(new VersionInfo("2.5.2", "2025-08-29", true)
                    {
                        Detials = new List<string>
                        {
                            "提升系统稳定性和兼容性"
                        }
                    });

                    // Index is assigned from position after all entries are added, starting at 1;
                    // with the 21 entries here the first gets 1 and the last gets 21, and
                    // inserting an entry anywhere shifts the Index of every entry after it.
                    for (int i = 0; i < _versions.Count; i++)
                    {
                        _versions[i].Index = i + 1;
                    }
                }
                return _versions;
            }
        }
    }
}
