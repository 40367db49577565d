/*
 * Builds the bake settings from the sdl configuration section and fills their values from the
 * PLCs. The constructor creates one VModule per sdl.Modules entry with a WQPart per listed zone, a
 * test module whose point count comes from the first module, the zone columns, the general items
 * and, for each Diff entry, one ConfItem per module keyed by its param. ReadPLC reads general
 * items from the first PLC, each per-module item from the PLC at its module index, and each zone
 * column from its module's PLC. ConfItem also parses edited text and writes values back.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace ZALVARO
{
    /// <summary>
    /// 烘烤设置: 由配置文件的 sdl 节建立, 参数值从各模块的 PLC 读取。
    /// </summary>
    public class VPlcSetting
    {
        /// <summary>
        /// 模块, 每个模块一台 PLC
        /// </summary>
        public List<VModule> mModules = new List<VModule>();
        /// <summary>
        /// 测温点
        /// </summary>
        public VModule mTest = new VModule();
        /// <summary>
        /// 温区设置的列
        /// </summary>
        public List<ColDef> mPartColumns = new List<ColDef>();
        /// <summary>
        /// 通用设置, 写到每台 PLC
        /// </summary>
        public List<ConfItem> mGenerals = new List<ConfItem>();
        /// <summary>
        /// 分模块设置: 参数名 -> 每个模块一项
        /// </summary>
        public OrderedDictionary mDiffs = new OrderedDictionary();
        /// <summary>
        /// Only a ReadPLC pass that read every value sets this to true; nothing here resets it to
        /// false.
        /// </summary>
        public bool m_readOk;

        public VPlcSetting(VJsonElement sdl)
        {
            VJsonElement mods = sdl["Modules"];
            for (int i = 0; i < mods.Length; i++)
            {
                VModule mod = new VModule();
                // This is the module's index and must match its PLC's index in the array passed to
                // ReadPLC.
                mod.mod = i;
                mod.name = (i + 1) + "#模块";
                VJsonElement parts = mods[i]["Parts"];
                for (int j = 0; j < parts.Length; j++)
                {
                    // The zone index j is stored as times and selects the zone's address in each
                    // column; values starts empty and is resized below once the column count is
                    // known.
                    mod.parts.Add(new WQPart(mod, parts[j].asString(), j, 0));
                }
                mModules.Add(mod);
            }
            mTest.name = "测温";
            // Test points come only from the first module's Test.Count, and they keep mod 0 from
            // the default VModule.
            int nTest = mods[0]["Test.Count"].asInt32();
            for (int j = 0; j < nTest; j++)
            {
                mTest.parts.Add(new WQPart(mTest, "测温点" + (j + 1), j, 0));
            }

            VJsonElement cols = sdl["Columns"];
            for (int i = 0; i < cols.Length; i++)
            {
                ColDef cd = new ColDef();
                cd.text = cols[i]["text"].asString();
                cd.unit = cols[i]["unit"].asInt32();
                cd.addrF = cols[i]["addrF"].asInt32();
                cd.step = cols[i]["step"].asInt32();
                cd.width = cols[i]["width"].asInt32();
                mPartColumns.Add(cd);
            }
            // Only module zones are sized here, so the test points' values arrays stay empty.
            foreach (VModule mod in mModules)
            {
                foreach (WQPart pa in mod.parts)
                {
                    pa.values = new int[mPartColumns.Count];
                }
            }

            VJsonElement gens = sdl["General"];
            for (int i = 0; i < gens.Length; i++)
            {
                // General items carry module 0, and ReadPLC reads them from the first PLC only.
                mGenerals.Add(new ConfItem(gens[i], 0));
            }
            VJsonElement diffs = sdl["Diff"];
            for (int i = 0; i < diffs.Length; i++)
            {
                List<ConfItem> list = new List<ConfItem>();
                // Each module gets its own ConfItem built from the same definition, so values can
                // differ per module.
                for (int m = 0; m < mModules.Count; m++)
                {
                    list.Add(new ConfItem(diffs[i], m));
                }
                // The key is the first item's param; a repeated param name makes
                // OrderedDictionary.Add throw ArgumentException.
                mDiffs.Add(list[0].param, list);
            }
        }

        /// <summary>
        /// 全部监控点数: 各模块的温区和测温点
        /// </summary>
        public int GetPartCount()
        {
            // For example, two modules of 6 zones plus 4 test points give 16.
            int n = mTest.parts.Count;
            foreach (VModule mod in mModules)
            {
                n += mod.parts.Count;
            }
            return n;
        }

        /// <summary>
        /// 从 PLC 读取全部设置值; 全部读到才置 m_readOk。
        /// </summary>
        public void ReadPLC(VPlcXinje[] plcs)
        {
            // Each PLC's previous m_bThrowException is saved, set to true for the pass and
            // restored in finally, whether or not the pass completes.
            bool[] oldThrow = new bool[plcs.Length];
            for (int i = 0; i < plcs.Length; i++)
            {
                oldThrow[i] = plcs[i].m_bThrowException;
                plcs[i].m_bThrowException = true;
            }
            try
            {
                foreach (ConfItem ci in mGenerals)
                {
                    ci.ReadPLC(plcs[0]);
                }
                foreach (List<ConfItem> list in mDiffs.Values)
                {
                    foreach (ConfItem ci in list)
                    {
                        // ci.mod picks the PLC, so plcs needs at least as many entries as there
                        // are modules.
                        ci.ReadPLC(plcs[ci.mod]);
                    }
                }
                foreach (VModule mod in mModules)
                {
                    foreach (WQPart pa in mod.parts)
                    {
                        for (int c = 0; c < mPartColumns.Count; c++)
                        {
                            ColDef cd = mPartColumns[c];
                            // For example, addrF 100, step 10 and zone 3 read HD130.
                            pa.values[c] = plcs[mod.mod].ReadWord("HD" + (cd.addrF + pa.times * cd.step));
                        }
                    }
                }
                // This is reached only when no read threw. On an exception, values read so far
                // stay, m_readOk keeps its old value and the message goes to VLog.
                m_readOk = true;
            }
            catch (Exception ex)
            {
                VLog.AddError(ex.Message);
            }
            finally
            {
                for (int i = 0; i < plcs.Length; i++)
                {
                    plcs[i].m_bThrowException = oldThrow[i];
                }
            }
        }
    }

    /// <summary>
    /// 模块
    /// </summary>
    public class VModule
    {
        /// <summary>
        /// PLC 数组中的序号
        /// </summary>
        public int mod;
        public string name = "";
        public List<WQPart> parts = new List<WQPart>();
    }

    /// <summary>
    /// 温区
    /// </summary>
    public class WQPart
    {
        public string name;
        public VModule mod;
        /// <summary>
        /// 模块内的温区序号
        /// </summary>
        public int times;
        /// <summary>
        /// 每列一个原始值
        /// </summary>
        public int[] values;
        public int CurValue;
        public int CoilValue;
        public VMonitorItem mi;

        public WQPart(VModule mod, string name, int times, int nValues)
        {
            this.mod = mod;
            this.name = name;
            this.times = times;
            this.values = new int[nValues];
        }
    }

    /// <summary>
    /// 温区设置的列: 地址为 HD(addrF + 温区序号 * step), 显示值为原始值 / unit。
    /// </summary>
    public class ColDef
    {
        public string text = "";
        public int unit = 1;
        public int addrF;
        public int step = 1;
        public int width = 100;
    }

    /// <summary>
    /// 参数项: HD 地址为连续的字, HM 地址为线圈 (1/0)。
    /// </summary>
    public class ConfItem
    {
        public string param;
        public string addr;
        public int mod;
        public int[] values;

        public ConfItem(VJsonElement def, int mod)
        {
            param = def["param"].asString();
            addr = def["addr"].asString();
            int count = def["count"].asInt32();
            // A missing or zero count still gives one value, which is all an HM item uses.
            values = new int[count > 0 ? count : 1];
            this.mod = mod;
        }

        public string valuesToString()
        {
            // For example, values {1, 0, 25} give "1,0,25", the form parseValues reads back.
            return string.Join(",", values);
        }

        /// <summary>
        /// 解析逗号分隔的值 (复选框的 True/False 为 1/0), 有变化时返回 true。
        /// </summary>
        public bool parseValues(string text)
        {
            // Empty entries are dropped, so "1,,2" gives two entries and later positions shift
            // left.
            string[] arr = text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            bool changed = false;
            // Extra entries are ignored and missing ones keep the old values; for example, values
            // {5, 6, 7} with text "5,9" set values[1] to 9 and return true.
            for (int i = 0; i < values.Length && i < arr.Length; i++)
            {
                bool b;
                int v = bool.TryParse(arr[i], out b) ? (b ? 1 : 0) : (int)Convert.ToDouble(arr[i]);
                if (v != values[i])
                {
                    values[i] = v;
                    changed = true;
                }
            }
            return changed;
        }

        public void WritePLC(VPlcXinje plc)
        {
            // An HM address is a single coil: only values[0] is written, as on or off.
            if (addr.StartsWith("HM"))
            {
                plc.WriteCoil(addr, values[0] != 0);
                return;
            }
            short[] words = new short[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                // The cast keeps the low 16 bits, so 40000 is sent as -25536.
                words[i] = (short)values[i];
            }
            plc.WriteMultiWord(addr, words);
        }

        public void ReadPLC(VPlcXinje plc)
        {
            if (addr.StartsWith("HM"))
            {
                values[0] = plc.ReadCoil(addr) ? 1 : 0;
                return;
            }
            // Words are signed, so a register holding 0xFFFF reads back as -1.
            short[] words = plc.ReadMultiWord(addr, values.Length);
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = words[i];
            }
        }
    }
}
