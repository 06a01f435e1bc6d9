/*
 * Builds an XML application-package manifest that registers one .NET module for AutoCAD, then
 * saves it to the given path. The root carries package metadata, and a Components element holds
 * the runtime requirements and the component entry. Values come from Config.AppInfo and
 * Config.AcadConfig, and addAttr attaches each attribute.
 */
using System;
using System.Linq;
using System.Xml;

namespace PritaVio.SetupW
{
   internal class InstallConfigFile
   {
      /// <summary>
      /// Any failure, including a failed save, is rethrown as a new Exception with the original
      /// kept as its inner exception.
      /// </summary>
      public void CreatePluginConfig(string fileName,string dirName)
      {
         try
         {
            XmlDocument xmlDoc = new XmlDocument();
            XmlNode node = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", "");
            xmlDoc.AppendChild(node);

            XmlNode applicationPackage = xmlDoc.CreateElement("ApplicationPackage");
            addAttr(xmlDoc, applicationPackage, "SchemaVersion", "1.0");
            addAttr(xmlDoc, applicationPackage, "OnlineDocumentation", Config.AppInfo.WEBSITEURL);
            addAttr(xmlDoc, applicationPackage, "Name", Config.AppInfo.APPNAME);
            addAttr(xmlDoc, applicationPackage, "Description", "技术支持:示例软件公司");
            addAttr(xmlDoc, applicationPackage, "Icon", "./Application/app.ico");
            addAttr(xmlDoc, applicationPackage, "Author", "示例作者");


            XmlElement components = xmlDoc.CreateElement("Components");

            XmlElement runtimeRequirements = xmlDoc.CreateElement("RuntimeRequirements");
            // IsX64 true gives "Win64", otherwise "Win32".
            addAttr(xmlDoc, runtimeRequirements, "OS", Config.AcadConfig.IsX64 ? "Win64" : "Win32");
            addAttr(xmlDoc, runtimeRequirements, "Platform", "AutoCAD");
            // SeriesMin and SeriesMax are both RVersion, so the manifest targets exactly one
            // series.
            addAttr(xmlDoc, runtimeRequirements, "SeriesMin", Config.AcadConfig.RVersion);
            addAttr(xmlDoc, runtimeRequirements, "SeriesMax", Config.AcadConfig.RVersion);
            components.AppendChild(runtimeRequirements);

            XmlElement componentEntry= xmlDoc.CreateElement("ComponentEntry");
            addAttr(xmlDoc, componentEntry, "AppName", Config.AppInfo.APPNAME);
            addAttr(xmlDoc, componentEntry, "AppDescription", "技术支持:示例软件公司");
            addAttr(xmlDoc, componentEntry, "AppType", ".NET");
            // dirName "X" gives "./GarriNiaTools/X/PritaVio.Tools.dll".
            addAttr(xmlDoc, componentEntry, "ModuleName", "./GarriNiaTools/"+dirName+"/PritaVio.Tools.dll");
            components.AppendChild(componentEntry);

            applicationPackage.AppendChild(components);

            // The root is appended after the declaration, so the declaration stays first in the
            // saved file.
            xmlDoc.AppendChild(applicationPackage);
            xmlDoc.Save(fileName);
         }
         catch (Exception ex)
         {
            throw new Exception("创建配置文件出错",ex);
         }
      }

      private void addAttr(XmlDocument xmlDoc, XmlNode node, string name, string value)
      {
         XmlAttribute attr = xmlDoc.CreateAttribute(name);
         attr.Value = value;
         node.Attributes.Append(attr);
      }
   }
}
