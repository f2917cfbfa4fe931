// Stand-in for UnityEngine.Event, EventType and EventModifiers: the IMGUI event record; Event.current is the event OnGUI is hearing
// (the player loop gives the frame's mouse and key events, then a repaint).
using System;

namespace UnityEngine
{
    public enum EventType
    {
        MouseDown = 0,
        MouseUp = 1,
        MouseMove = 2,
        MouseDrag = 3,
        KeyDown = 4,
        KeyUp = 5,
        ScrollWheel = 6,
        Repaint = 7,
        Layout = 8,
        DragUpdated = 9,
        DragPerform = 10,
        Ignore = 11,
        Used = 12,
        ValidateCommand = 13,
        ExecuteCommand = 14,
        DragExited = 15,
        ContextClick = 16,
        MouseEnterWindow = 20,
        MouseLeaveWindow = 21
    }

    [Flags]
    public enum EventModifiers
    {
        None = 0,
        Shift = 1,
        Control = 2,
        Alt = 4,
        Command = 8,
        Numeric = 16,
        CapsLock = 32,
        FunctionKey = 64
    }

    public sealed class Event
    {
        public Event()
        {
        }

        public Event(Event other)
        {
            // A null source leaves a default Layout event here, where Unity throws an
            // ArgumentException.
            if (other == null)
            {
                return;
            }
            type = other.type;
            button = other.button;
            keyCode = other.keyCode;
            modifiers = other.modifiers;
            mousePosition = other.mousePosition;
            delta = other.delta;
            character = other.character;
            clickCount = other.clickCount;
        }

        public static Event current { get; set; }

        public EventType type { get; set; } = EventType.Layout;

        public int button { get; set; }

        public KeyCode keyCode { get; set; }

        public EventModifiers modifiers { get; set; }

        public Vector2 mousePosition { get; set; }

        public Vector2 delta { get; set; }

        public char character { get; set; }

        public int clickCount { get; set; }

        public bool isKey
        {
            get { return type == EventType.KeyDown || type == EventType.KeyUp; }
        }

        public bool isMouse
        {
            get
            {
                return type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseMove || type == EventType.MouseDrag
                    || type == EventType.ContextClick || type == EventType.MouseEnterWindow || type == EventType.MouseLeaveWindow;
            }
        }

        public bool isScrollWheel
        {
            get { return type == EventType.ScrollWheel; }
        }

        public bool shift
        {
            get { return Has(EventModifiers.Shift); }
            set { Set(EventModifiers.Shift, value); }
        }

        public bool control
        {
            get { return Has(EventModifiers.Control); }
            set { Set(EventModifiers.Control, value); }
        }

        public bool alt
        {
            get { return Has(EventModifiers.Alt); }
            set { Set(EventModifiers.Alt, value); }
        }

        public bool command
        {
            get { return Has(EventModifiers.Command); }
            set { Set(EventModifiers.Command, value); }
        }

        public bool capsLock
        {
            get { return Has(EventModifiers.CapsLock); }
            set { Set(EventModifiers.CapsLock, value); }
        }

        private bool Has(EventModifiers flag)
        {
            return (modifiers & flag) != 0;
        }

        private void Set(EventModifiers flag, bool on)
        {
            modifiers = on ? modifiers | flag : modifiers & ~flag;
        }

        /// <summary>
        /// Any event type is marked Used here, where Unity logs a warning when Use is called on a
        /// Repaint or Layout event.
        /// </summary>
        public void Use()
        {
            type = EventType.Used;
        }

        public override string ToString()
        {
            return "Event:" + type;
        }
    }
}
