using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Localization;
using IO = GH_IO.Serialization;

namespace Valdelio.Grasshopper.Components.ComponentUI
{
    /// <summary>
    /// Base class for Valdelio components with dropdown selectors.
    /// Subclasses supply only their dropdown layout; saving and reloading the
    /// selections, and providing a custom attributes instance for the UI, are
    /// shared here.
    /// </summary>
    public abstract class GH_ValdelioDropDownComponent : GH_ValdelioComponent
    {
        /// <summary>
        /// Reset to false by Read so the dropdowns are rebuilt before saved selections are applied.
        /// </summary>
        protected bool IsInitialised;

        /// <summary>
        /// Populates <see cref="DropDownItems"/>, <see cref="SelectedItems"/>,
        /// and <see cref="SpacerDescriptions"/>.
        /// Called lazily from <see cref="CreateAttributes"/> while
        /// <see cref="IsInitialised"/> is <c>false</c>, and before restoring
        /// saved selections.
        /// </summary>
        protected abstract void InitialiseDropdowns();

        /// <summary>
        /// Sets the selected item index for a single dropdown column.
        /// </summary>
        public abstract void SetSelected(int dropdownIndex, int itemIndex);

        protected List<List<string>> DropDownItems = new();
        protected List<string> SelectedItems = new();
        protected List<string> SpacerDescriptions = new();

        protected GH_ValdelioDropDownComponent(
            string name,
            string nickname,
            string description,
            string subCategory)
            : base(name, nickname, description, subCategory)
        {
        }

        public override void CreateAttributes()
        {
            // Builds the dropdown lists only the first time, so the attributes receive populated
            // lists.
            if (!IsInitialised)
            {
                InitialiseDropdowns();
            }

            m_attributes = new ValdelioDropDownAttributes(
                this,
                SetSelected,
                DropDownItems,
                SelectedItems,
                SpacerDescriptions);
        }

        protected void ReadDropdownOverride(IGH_DataAccess da, int inputIndex, int dropdownIndex)
        {
            if (inputIndex < 0 || inputIndex >= Params.Input.Count)
            {
                return;
            }

            // An unwired input leaves the dropdown's current selection untouched.
            if (Params.Input[inputIndex].SourceCount == 0)
            {
                return;
            }

            var sel = 0;
            // A value that cannot be read, or is out of range for the column, is ignored with no
            // message.
            if (da.GetData(inputIndex, ref sel)
                && dropdownIndex >= 0 && dropdownIndex < DropDownItems.Count
                && sel >= 0 && sel < DropDownItems[dropdownIndex].Count)
            {
                SetSelected(dropdownIndex, sel);
            }
        }

        public override bool Write(IO.GH_IWriter writer)
        {
            // Saves the selected item text, not its index, one entry per column.
            writer.SetInt32(StringTable.DropdownSelectionCountKey(), SelectedItems.Count);
            for (var i = 0; i < SelectedItems.Count; i++)
            {
                writer.SetString(StringTable.DropdownSelectionIndexKey(), i, SelectedItems[i]);
            }

            return base.Write(writer);
        }

        public override bool Read(IO.GH_IReader reader)
        {
            if (reader.ItemExists(StringTable.DropdownSelectionCountKey()))
            {
                IsInitialised = false;
                // Rebuilds the defaults first, so any column without a usable saved entry keeps
                // its default.
                InitialiseDropdowns();
                var count = reader.GetInt32(StringTable.DropdownSelectionCountKey());
                // Stops at the shorter of the saved count and the current column count. Saved text
                // no longer in a column is skipped.
                for (var i = 0; i < count && i < DropDownItems.Count; i++)
                {
                    var key = reader.GetString(StringTable.DropdownSelectionIndexKey(), i);
                    var idx = DropDownItems[i].IndexOf(key);
                    if (idx >= 0)
                    {
                        SetSelected(i, idx);
                    }
                }
            }

            return base.Read(reader);
        }
    }
}
