/*
 * Stand-in for the game's save system (Verse.Scribe): writes and reads the game's components as
 * XML for real. Loading reads every value first (LoadingVars), then runs ExposeData once more on
 * each loaded object (PostLoadInit). The world (map, mechs, mechanitor) is not part of this save.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Verse
{
    public enum LoadSaveMode
    {
        Inactive,
        Saving,
        LoadingVars,
        PostLoadInit
    }

    public enum LookMode
    {
        Value,
        Deep
    }

    public static class Scribe
    {
        public static LoadSaveMode mode;

        /// <summary>
        /// The node that the Look calls write into or read from.
        /// </summary>
        internal static XElement curParent;

        internal static void EnterNode(XElement node, IExposable obj)
        {
            XElement parent = curParent;
            curParent = node;
            obj.ExposeData();
            curParent = parent;
        }
    }

    public static class GameDataSaveLoader
    {
        public static void SaveGame(string path)
        {
            XElement game = new XElement("game");
            Scribe.mode = LoadSaveMode.Saving;
            try
            {
                Scribe.EnterNode(game, Current.Game);
            }
            finally
            {
                Scribe.mode = LoadSaveMode.Inactive;
            }
            new XElement("savegame", game).Save(path);
        }

        /// <summary>
        /// Replaces the running game's components with those of the file.
        /// </summary>
        public static void LoadGame(string path)
        {
            XElement game = XElement.Load(path).Element("game");
            try
            {
                Scribe.mode = LoadSaveMode.LoadingVars;
                Scribe.EnterNode(game, Current.Game);
                Scribe.mode = LoadSaveMode.PostLoadInit;
                Current.Game.ExposeData();
            }
            finally
            {
                Scribe.mode = LoadSaveMode.Inactive;
            }
        }
    }

    public static class Scribe_Values
    {
        public static void Look<T>(ref T value, string label, T defaultValue = default)
        {
            if (Scribe.mode == LoadSaveMode.Saving && !Equals(value, defaultValue))
            {
                Scribe.curParent.Add(new XElement(label, value));
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                XElement node = Scribe.curParent.Element(label);
                value = node == null ? defaultValue : FromText<T>(node.Value);
            }
        }

        internal static T FromText<T>(string text) => (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
    }

    public static class Scribe_Collections
    {
        /// <summary>
        /// Saves a list as "li" entries: values as text, deep entries through their own
        /// ExposeData, with a Class attribute where the entry's type is not T. A list missing from
        /// the file loads as null. Deep entries are made with ctorArgs.
        /// </summary>
        public static void Look<T>(ref List<T> list, string label, LookMode lookMode, params object[] ctorArgs)
        {
            if (Scribe.mode == LoadSaveMode.Saving && list != null)
            {
                XElement node = new XElement(label);
                Scribe.curParent.Add(node);
                foreach (T item in list)
                {
                    XElement li = new XElement("li");
                    node.Add(li);
                    if (lookMode == LookMode.Value)
                    {
                        li.Value = Convert.ToString(item, CultureInfo.InvariantCulture);
                        continue;
                    }
                    if (item.GetType() != typeof(T))
                    {
                        li.SetAttributeValue("Class", item.GetType().FullName);
                    }
                    Scribe.EnterNode(li, (IExposable)item);
                }
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                XElement node = Scribe.curParent.Element(label);
                list = node?.Elements("li").Select(li => lookMode == LookMode.Value ? Scribe_Values.FromText<T>(li.Value) : MakeDeep<T>(li, ctorArgs)).ToList();
            }
            else if (Scribe.mode == LoadSaveMode.PostLoadInit && lookMode == LookMode.Deep && list != null)
            {
                foreach (T item in list)
                {
                    ((IExposable)item).ExposeData();
                }
            }
        }

        public static void Look<T>(ref HashSet<T> set, string label, LookMode lookMode)
        {
            List<T> list = set?.ToList();
            Look(ref list, label, lookMode);
            if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                set = list == null ? null : new HashSet<T>(list);
            }
        }

        private static T MakeDeep<T>(XElement li, object[] ctorArgs)
        {
            string className = li.Attribute("Class")?.Value;
            Type type = className == null ? typeof(T) : GenTypes.AllTypes.First(t => t.FullName == className);
            T item = (T)Activator.CreateInstance(type, ctorArgs);
            Scribe.EnterNode(li, (IExposable)item);
            return item;
        }
    }
}
