// Stands in for Mono.Android's Java.Lang.Object, Java.IO.File and Java.Util.Locale.
using System;
using System.Globalization;

namespace Java.Lang
{
    /// <summary>Base of every bound Java type; here there is no Java peer to release.</summary>
    public class Object : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class IllegalArgumentException : Exception
    {
        public IllegalArgumentException(string message) : base(message) { }
    }

    public class IllegalStateException : Exception
    {
        public IllegalStateException(string message) : base(message) { }
    }
}

namespace Java.IO
{
    /// <summary>A path name, as java.io.File.</summary>
    public class File : Java.Lang.Object
    {
        public File(string pathname)
        {
            Path = pathname;
        }

        public string Path { get; }

        public override string ToString() => Path;
    }
}

namespace Java.Util
{
    /// <summary>
    /// The device's locale, taken from the process culture (LANG); a device always has one, so
    /// the invariant culture reads as en_US.
    /// </summary>
    public class Locale : Java.Lang.Object
    {
        readonly string _language, _country, _script;

        Locale(string language, string country, string script)
        {
            _language = language;
            _country = country;
            _script = script;
        }

        public static Locale Default
        {
            get
            {
                var name = CultureInfo.CurrentCulture.Name;
                if (string.IsNullOrEmpty(name))
                {
                    return new Locale("en", "US", "");
                }
                string language = null, country = "", script = "";
                foreach (var part in name.Split('-'))
                {
                    if (language == null) language = part;
                    else if (part.Length == 4) script = part;
                    else if (country.Length == 0) country = part.ToUpperInvariant();
                }
                return new Locale(language, country, script);
            }
        }

        /// <summary>Java's form: ll_CC, with _#Script when a script is set.</summary>
        public override string ToString()
        {
            var text = _language;
            if (_country.Length > 0 || _script.Length > 0) text += "_" + _country;
            if (_script.Length > 0) text += "_#" + _script;
            return text;
        }
    }
}
