// Stands in for the Revit UI API (RevitAPIUI.dll): the ribbon's item data, its panels and items.
// Enabled, images, tool tips and Current stay readable once set; the host presses buttons (RevitHost.PressButton).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public enum ContextualHelpType
    {
        Url,
    }

    public class ContextualHelp
    {
        /// <summary>
        /// Both arguments are dropped in this stub, unlike Revit's ContextualHelp, which keeps them
        /// as its HelpType and HelpPath.
        /// </summary>
        public ContextualHelp(ContextualHelpType helpType, string helpPath)
        {
        }
    }

    public abstract class RibbonItemData
    {
        private protected RibbonItemData(string name, string text)
        {
            Name = name;
            Text = text;
        }

        public string Name { get; }
        public string Text { get; set; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }

        /// <summary>
        /// Does nothing in this stub, unlike Revit, where the help is attached to the item made
        /// from this data.
        /// </summary>
        public void SetContextualHelp(ContextualHelp contextualHelp)
        {
        }
    }

    public abstract class ButtonData : RibbonItemData
    {
        private protected ButtonData(string name, string text) : base(name, text)
        {
        }

        public ImageSource Image { get; set; }
        public ImageSource LargeImage { get; set; }
    }

    /// <summary>A button that runs the command class <paramref name="className"/> of the assembly at <paramref name="assemblyName"/>.</summary>
    public class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; }
        public string ClassName { get; }
        public string AvailabilityClassName { get; set; }
    }

    public class ToggleButtonData : PushButtonData
    {
        public ToggleButtonData(string name, string text, string assemblyName, string className) : base(name, text, assemblyName, className)
        {
        }
    }

    public class PulldownButtonData : ButtonData
    {
        public PulldownButtonData(string name, string text) : base(name, text)
        {
        }
    }

    public class SplitButtonData : PulldownButtonData
    {
        public SplitButtonData(string name, string text) : base(name, text)
        {
        }
    }

    public class RadioButtonGroupData : RibbonItemData
    {
        public RadioButtonGroupData(string name) : base(name, null)
        {
        }
    }

    public class ComboBoxData : RibbonItemData
    {
        public ComboBoxData(string name) : base(name, null)
        {
        }
    }

    public class ComboBoxMemberData : ButtonData
    {
        public ComboBoxMemberData(string name, string text) : base(name, text)
        {
        }
    }

    /// <summary>A ribbon item; it can run only while it, its group and its panel are enabled.</summary>
    public class RibbonItem
    {
        internal RibbonItem(RibbonItemData data, RibbonPanel panel, RibbonItem parent)
        {
            Name = data.Name;
            ItemText = data.Text;
            ToolTip = data.ToolTip;
            LongDescription = data.LongDescription;
            Panel = panel;
            Parent = parent;
        }

        public string Name { get; }
        public string ItemText { get; set; }
        public bool Enabled { get; set; } = true;
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }

        /// <summary>
        /// Does nothing in this stub, unlike Revit, where the help is attached to the item.
        /// </summary>
        public void SetContextualHelp(ContextualHelp contextualHelp)
        {
        }

        internal RibbonPanel Panel { get; }
        internal RibbonItem Parent { get; }
        internal bool IsUsable => Enabled && Panel.Enabled && (Parent?.IsUsable ?? true);
        internal virtual IEnumerable<RibbonItem> Children => Enumerable.Empty<RibbonItem>();

        /// <summary>Makes the item for its data, as RibbonPanel.AddItem and AddStackedItems do.</summary>
        internal static RibbonItem Create(RibbonItemData data, RibbonPanel panel, RibbonItem parent) => data switch
        {
            ToggleButtonData d => new ToggleButton(d, panel, parent),
            PushButtonData d => new PushButton(d, panel, parent),
            SplitButtonData d => new SplitButton(d, panel, parent),
            PulldownButtonData d => new PulldownButton(d, panel, parent),
            RadioButtonGroupData d => new RadioButtonGroup(d, panel, parent),
            ComboBoxData d => new ComboBox(d, panel, parent),
            _ => throw new ArgumentException("A ribbon panel cannot hold a " + data.GetType().Name + "."),
        };
    }

    /// <summary>A button; its images are kept with the data it was made from.</summary>
    public class RibbonButton : RibbonItem
    {
        private readonly ButtonData m_data;

        internal RibbonButton(ButtonData data, RibbonPanel panel, RibbonItem parent) : base(data, panel, parent)
        {
            m_data = data;
        }

        public ImageSource LargeImage
        {
            get => m_data.LargeImage;
            set => m_data.LargeImage = value;
        }
    }

    public class PushButton : RibbonButton
    {
        internal PushButton(PushButtonData data, RibbonPanel panel, RibbonItem parent) : base(data, panel, parent)
        {
            AssemblyName = data.AssemblyName;
            ClassName = data.ClassName;
            AvailabilityClassName = data.AvailabilityClassName;
        }

        public string AssemblyName { get; }
        public string ClassName { get; }
        public string AvailabilityClassName { get; set; }
    }

    public class ToggleButton : PushButton
    {
        internal ToggleButton(ToggleButtonData data, RibbonPanel panel, RibbonItem parent) : base(data, panel, parent)
        {
        }
    }

    public class PulldownButton : RibbonButton
    {
        private readonly List<PushButton> m_buttons = new();

        internal PulldownButton(PulldownButtonData data, RibbonPanel panel, RibbonItem parent) : base(data, panel, parent)
        {
        }

        public PushButton AddPushButton(PushButtonData buttonData)
        {
            var button = new PushButton(buttonData, Panel, this);
            m_buttons.Add(button);
            return button;
        }

        internal override IEnumerable<RibbonItem> Children => m_buttons;
    }

    public class SplitButton : PulldownButton
    {
        internal SplitButton(SplitButtonData data, RibbonPanel panel, RibbonItem parent) : base(data, panel, parent)
        {
        }

        public bool IsSynchronizedWithCurrentItem { get; set; } = true;
    }

    /// <summary>Toggle buttons of which one is current; the first one added is current until another is set.</summary>
    public class RadioButtonGroup : RibbonItem
    {
        private readonly List<ToggleButton> m_buttons = new();

        internal RadioButtonGroup(RadioButtonGroupData data, RibbonPanel panel, RibbonItem parent) : base(data, panel, parent)
        {
        }

        public ToggleButton Current { get; set; }

        public ToggleButton AddItem(ToggleButtonData buttonData)
        {
            var button = new ToggleButton(buttonData, Panel, this);
            m_buttons.Add(button);
            Current ??= button;
            return button;
        }

        public IList<ToggleButton> GetItems() => new List<ToggleButton>(m_buttons);

        internal override IEnumerable<RibbonItem> Children => m_buttons;
    }

    public class ComboBoxMember : RibbonButton
    {
        internal ComboBoxMember(ComboBoxMemberData data, RibbonPanel panel, RibbonItem parent) : base(data, panel, parent)
        {
        }
    }

    /// <summary>
    /// A drop-down list; the first member added is current until another is set. Setting Current raises no event.
    /// </summary>
    public class ComboBox : RibbonItem
    {
        private readonly List<ComboBoxMember> m_members = new();

        internal ComboBox(ComboBoxData data, RibbonPanel panel, RibbonItem parent) : base(data, panel, parent)
        {
        }

        public ComboBoxMember Current { get; set; }

        public event EventHandler<ComboBoxCurrentChangedEventArgs> CurrentChanged;

        public ComboBoxMember AddItem(ComboBoxMemberData memberData)
        {
            var member = new ComboBoxMember(memberData, Panel, this);
            m_members.Add(member);
            Current ??= member;
            return member;
        }

        public IList<ComboBoxMember> GetItems() => new List<ComboBoxMember>(m_members);

        internal override IEnumerable<RibbonItem> Children => m_members;
    }

    public class TextBox : RibbonItem
    {
        internal TextBox(RibbonItemData data, RibbonPanel panel, RibbonItem parent) : base(data, panel, parent)
        {
        }

        public object Value { get; set; }
    }

    /// <summary>A panel of a ribbon tab; while it is disabled none of its items can run.</summary>
    public class RibbonPanel
    {
        private readonly List<RibbonItem> m_items = new();
        private readonly List<int> m_separatorPositions = new();

        /// <summary>
        /// The name is dropped in this stub, unlike Revit's RibbonPanel, which keeps it as its
        /// Name.
        /// </summary>
        internal RibbonPanel(string name)
        {
        }

        public bool Enabled { get; set; } = true;

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            var item = RibbonItem.Create(itemData, this, null);
            m_items.Add(item);
            return item;
        }

        public void AddSeparator() => m_separatorPositions.Add(m_items.Count);

        /// <summary>Two items stacked in one column.</summary>
        public IList<RibbonItem> AddStackedItems(RibbonItemData item1, RibbonItemData item2) => new List<RibbonItem> { AddItem(item1), AddItem(item2) };

        /// <summary>The panel's items and the items they hold (split-button entries, radio toggles, combo-box members).</summary>
        internal IEnumerable<RibbonItem> AllItems => m_items.SelectMany(i => new[] { i }.Concat(i.Children));
    }
}
