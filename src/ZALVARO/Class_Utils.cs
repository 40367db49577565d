/*
 * VPath finds the folder holding the running executable once, caches it in a static field, and
 * builds file paths beneath it. It also loads the application's JSON configuration from that
 * folder, preferring app.json over default.json. GenericTypeConverter lets a property grid show a
 * value of type T as an expandable object. It turns the value into a string with ToString, lists
 * T's properties for editing, and builds a new T from the edited property values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.ComponentModel;
using System.Globalization;
using System.Collections;
using System.Windows.Forms;
using System.Drawing.Design;
using System.IO;
using System.Reflection;

namespace ZALVARO
{
    public class VPath
    {
        private static string mAppPath = "";
        private static VJsonElement m_conf = null;
        public static string GetAppPath()
        {
            // An empty string means the folder is not yet known, so the lookup runs only on the
            // first call. For C:\app\run.exe the result is C:\app, with no trailing separator. The
            // '/' search runs only when no backslash is found past index 0.
            if(mAppPath.Equals("")){
                mAppPath = Application.ExecutablePath;
                int index = mAppPath.LastIndexOf('\\');
                if (index > 0)
                {
                    mAppPath = mAppPath.Substring(0, index);
                }
                else
                {
                    index = mAppPath.LastIndexOf('/');
                    if (index > 0)
                    {
                        mAppPath = mAppPath.Substring(0, index);
                    }
                }
            }
            return mAppPath;
        }

        public static string GetPath(string subPath)
        {
            // subPath is joined as is, with no separator added, so it should start with one, as in
            // "\\samples".
            return GetAppPath() + subPath;
        }

        public static VJsonElement GetAppConf()
        {
            // m_conf keeps the last loaded result, so when neither file exists the previous value
            // is returned, which is null before any load.
            if (File.Exists(GetAppPath() + "\\app.json"))
            {
                m_conf = VJson.DecodeFile(GetAppPath() + "\\app.json");
            }
            else if (File.Exists(GetAppPath() + "\\default.json"))
            {
                m_conf = VJson.DecodeFile(GetAppPath() + "\\default.json");
            }
            return m_conf;
        }


    }

    internal class GenericTypeConverter<T> : ExpandableObjectConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context,
           Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context,
           Type destinationType)
        {
            return destinationType == typeof(string);
        }

        public override object ConvertTo(ITypeDescriptorContext context,
           CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                // Return the string representation stored in the 
                // Data property.
                return value.ToString();
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object CreateInstance(ITypeDescriptorContext context,
            IDictionary propertyValues)
        {
            // A new object, boxed once, so the values set below stay in it for a struct too.
            object newItem = Activator.CreateInstance(typeof(T));

            // Each public property of T is assigned the entry of propertyValues whose key is that
            // property's name.
            foreach (System.Reflection.PropertyInfo p in typeof(T).GetProperties())
            {
                p.SetValue(newItem, propertyValues[p.Name], null);
            }

            return newItem;
        }

        public override PropertyDescriptorCollection GetProperties(
           ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            // The list comes from type T, not from value, so every instance shows the same set of
            // properties.
            PropertyDescriptorCollection collection = TypeDescriptor.GetProperties(typeof(T), attributes);
            return collection;
        }

        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }
    }

}
