/*
 * Holds device settings as a help image path plus two observable lists: program buffer entries
 * that pair a buffer number with a label, and variable entries with name, type, authority and
 * value. Both collections add an indexer that takes an enum and uses its value as a list position,
 * and the buffer list can also turn a label into its buffer number.
 */
using Aurora.Api;
using PropertyTools.DataAnnotations;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace AuroraACS
{
    public class ACSDeviceSetting : ISettingItem
    {
        [InputFilePath()]
        public string HelpImagePath { get; set; }

        public BufferInfoCollection BufferInfoList { get; set; } = new BufferInfoCollection();

        public VariableValueCollection VariableValueList { get; set; } = new VariableValueCollection();
    }

    public class BufferInfoCollection : ObservableCollection<BufferInfo>
    {
        public BufferInfoCollection() : base() { }
        public BufferInfoCollection(IEnumerable<BufferInfo> collection) : base(collection) { }
        public BufferInfoCollection(List<BufferInfo> list) : base(list) { }

        /// <summary>
        /// Converts the enum member to its integer value and uses it as a position: a member with
        /// value 2 returns the third item's Label; values outside 0..Count-1 throw.
        /// </summary>
        public string this[Enum index]
        {
            get { return this[Convert.ToInt32(index)].Label; }
        }

        /// <summary>
        /// Matches Label exactly and case-sensitively; with duplicate labels the earlier entry's
        /// BufferNo wins.
        /// </summary>
        public int this[string Label]
        {
            get { return this.FirstOrDefault(t => t.Label == Label).BufferNo; }
        }
    }

    public class BufferInfo
    {
        public int BufferNo { get; set; } = -1;
        public string Description { get; set; } = string.Empty;
        public string Label { get; set; } = string.Empty;
    }

    public class VariableValueCollection : ObservableCollection<VariableValue>
    {
        public VariableValueCollection() : base() { }

        public VariableValueCollection(IEnumerable<VariableValue> collection) : base(collection) { }

        public VariableValueCollection(List<VariableValue> list) : base(list) { }

        public string this[Enum index]
        {
            get { return this[Convert.ToInt32(index)].VariableValueName; }
        }
    }

    public class VariableValue
    {
        public int Index { get; set; }
        public string VariableValueName { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string DataType { get; set; } = "R";
        public string Authority { get; set; } = string.Empty;
        public bool IsSelectReference { get; set; } = false;
        public int ReferenceBuffer { get; set; } = -1;
        public double Value { get; set; } = -1;
    }
}
