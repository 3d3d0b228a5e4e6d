/*
 * Carries the options for one save pass: a timestamp fixed when the object is created, the
 * XmlWriter that output goes to, and the IsNodeTemplate, IsClassScope and IsShallow flags that
 * callers set and read.
 */
using System;
using System.Xml;

namespace TallaNix.Data
{
    public class ConfWriterSettings
    {
        public ConfWriterSettings()
        {
            // DateTime.Now is local time, and the setter is private, so every writer sharing this
            // object reads the same moment for the whole pass.
            Timestamp = DateTime.Now;
        }

        // 一次保存操作共用的时间戳
        // 编写者初始化，写出者引用，值类型
        private DateTime _timestamp;
        public DateTime Timestamp
        {
            get => _timestamp;
            private set => _timestamp = value;
        }

        // XML 写出器
        private XmlWriter _xmlWriter;
        public XmlWriter XmlWriter
        {
            get => _xmlWriter;
            set => _xmlWriter = value;
        }

        // 是否模板节点结构信息
        private bool _isNodeTemplate;
        public bool IsNodeTemplate
        {
            get => _isNodeTemplate;
            set => _isNodeTemplate = value;
        }

        private bool _isClassScope;
        public bool IsClassScope
        {
            get => _isClassScope;
            set => _isClassScope = value;
        }


        // 是否浅度序列化
        private bool _isShallow;
        public bool IsShallow
        {
            get => _isShallow;
            set => _isShallow = value;
        }
    }
}
