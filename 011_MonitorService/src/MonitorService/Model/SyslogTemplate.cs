/*
 * Plain data holders for the syslog catalog. SyslogTemplate ties an enum id to a display name, a
 * file name and the template text, and Macro ties a placeholder token to a description and the
 * filter it belongs to. All values are fixed in the constructors and only read afterwards.
 */
namespace MonitorService.Model
{
    public class SyslogTemplate
    {
        private readonly SyslogTemplateEnum _id;
        private readonly string _name;
        private readonly string _fileName;
        private readonly string _template;

        public SyslogTemplate(SyslogTemplateEnum id, string name, string fileName, string template)
        {
            _id = id;
            _name = name;
            _fileName = fileName;
            _template = template;
        }

        public SyslogTemplateEnum Id => _id;
        public string Name => _name;
        public string FileName => _fileName;
        public string Template => _template;
        
        /// <summary>
        /// Returns the display name, which is not unique: two catalog entries are both named LEEF.
        /// </summary>
        public override string ToString() => _name;
    }

    public class Macro
    {
        private readonly string _name;
        private readonly string _description;
        private readonly SyslogTemplateFilter _filter;

        public Macro(string name, string description, SyslogTemplateFilter filter)
        {
            _name = name;
            _description = description;
            _filter = filter;
        }

        public string Name => _name;
        public string Description => _description;
        public SyslogTemplateFilter Filter => _filter;
    }
}
