// Stand-in for the Input System's Keyboard and Mouse, their controls, and the host that drives them between frames.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        internal float value;
        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame { get; private set; }
        public bool wasReleasedThisFrame { get; private set; }

        internal void Set(float newValue)
        {
            var pressed = newValue >= .5f;
            wasPressedThisFrame = pressed && !isPressed;
            wasReleasedThisFrame = !pressed && isPressed;
            isPressed = pressed;
            value = newValue;
        }
    }

    public class KeyControl : ButtonControl { }

    public class Vector2Control
    {
        internal Vector2 value;
        public Vector2 ReadValue() => value;
    }
}

namespace UnityEngine.InputSystem
{
    public class Keyboard
    {
        /// <summary>
        /// Never null in this stub, while the Input System gives null when no keyboard is present.
        /// </summary>
        public static Keyboard current => InputHost.keyboard;
        // Control names as in Input System paths (<Keyboard>/leftShift, <Keyboard>/1).
        internal readonly Dictionary<string, ButtonControl> keys = new(StringComparer.OrdinalIgnoreCase);

        internal Keyboard()
        {
            var names = new List<string>(("space enter tab backquote quote semicolon comma period slash backslash leftBracket " +
                "rightBracket minus equals leftShift rightShift leftAlt rightAlt leftCtrl rightCtrl leftMeta rightMeta contextMenu " +
                "escape leftArrow rightArrow upArrow downArrow backspace pageDown pageUp home end insert delete capsLock numLock " +
                "printScreen scrollLock pause numpadEnter numpadDivide numpadMultiply numpadPlus numpadMinus numpadPeriod " +
                "numpadEquals").Split(' '));
            for (var c = 'a'; c <= 'z'; c++) names.Add(c.ToString());
            for (var i = 0; i <= 9; i++) names.Add("numpad" + i);
            for (var i = 1; i <= 12; i++) names.Add("f" + i);
            foreach (var name in names) keys[name] = new KeyControl();
            // Digit keys are named "1" in paths and Digit1 in the Key enum; both reach the same control.
            for (var i = 0; i <= 9; i++) keys["digit" + i] = keys[i.ToString()] = new KeyControl();
        }

        KeyControl Key(string name) => (KeyControl)keys[name];
        public KeyControl aKey => Key("a");
        public KeyControl dKey => Key("d");
        public KeyControl eKey => Key("e");
        public KeyControl fKey => Key("f");
        public KeyControl rKey => Key("r");
        public KeyControl sKey => Key("s");
        public KeyControl wKey => Key("w");
        public KeyControl f1Key => Key("f1");
        public KeyControl enterKey => Key("enter");
        public KeyControl escapeKey => Key("escape");
        public KeyControl leftArrowKey => Key("leftArrow");
        public KeyControl rightArrowKey => Key("rightArrow");
        public KeyControl upArrowKey => Key("upArrow");
        public KeyControl downArrowKey => Key("downArrow");
    }

    public class Mouse
    {
        /// <summary>
        /// Never null in this stub, while the Input System gives null when no mouse is present.
        /// </summary>
        public static Mouse current => InputHost.mouse;
        // Screen pixels, origin bottom-left.
        public Vector2Control position { get; } = new();
        public Vector2Control scroll { get; } = new();
        public ButtonControl leftButton { get; } = new();
        public ButtonControl rightButton { get; } = new();
        internal readonly ButtonControl scrollUp = new(), scrollDown = new();
        internal readonly Dictionary<string, ButtonControl> buttons = new(StringComparer.OrdinalIgnoreCase);

        internal Mouse()
        {
            buttons["leftButton"] = leftButton;
            buttons["rightButton"] = rightButton;
            buttons["scroll/up"] = scrollUp;
            buttons["scroll/down"] = scrollDown;
        }
    }

    // The host's side: changes given between frames take effect at the next frame's input update, one change
    // per control and frame, so a press and release given together still make a press, then a release.
    public static class InputHost
    {
        internal static readonly Keyboard keyboard = new();
        internal static readonly Mouse mouse = new();
        internal static readonly List<InputAction> enabledActions = new();
        internal static readonly List<PlayerInput> players = new();
        static readonly Dictionary<ButtonControl, Queue<bool>> pending = new();
        static Vector2? pendingPosition;
        static float pendingScroll;

        static InputHost()
        {
            Engine.BeforeUpdate += Update;
            Engine.Resetting += Reset;
        }

        // controlName: an Input System key name ("w", "leftShift", "space", "1" or "digit1", "f1") or
        // "leftButton"/"rightButton".
        public static void Press(string controlName) => Queue(controlName, true);
        public static void Release(string controlName) => Queue(controlName, false);

        public static void Tap(string controlName)
        {
            Press(controlName);
            Release(controlName);
        }

        public static void SetMousePosition(Vector2 screenPosition) => pendingPosition = screenPosition;

        // Positive is up, away from the user; the value reaches Mouse.scroll.y for one frame.
        public static void Scroll(float dy) => pendingScroll += dy;

        static void Queue(string controlName, bool pressed)
        {
            var control = Control(controlName);
            if (!pending.TryGetValue(control, out var queue))
                pending[control] = queue = new Queue<bool>();
            queue.Enqueue(pressed);
        }

        // A name as in a binding path after the device: "<Keyboard>/w", "<Mouse>/scroll/up".
        internal static ButtonControl Control(string path)
        {
            ButtonControl control = null;
            if (path.StartsWith("<Mouse>/", StringComparison.OrdinalIgnoreCase))
                mouse.buttons.TryGetValue(path.Substring(8), out control);
            else if (path.StartsWith("<Keyboard>/", StringComparison.OrdinalIgnoreCase))
                keyboard.keys.TryGetValue(path.Substring(11), out control);
            else if (!mouse.buttons.TryGetValue(path, out control))
                keyboard.keys.TryGetValue(path, out control);
            // An unknown path throws here, so an asset whose binding names a device this host
            // lacks, such as a gamepad, fails to load, where the Input System loads it and leaves
            // that binding without controls.
            return control ?? throw new ArgumentException($"Unknown input control '{path}'");
        }

        static void Update()
        {
            foreach (var control in Buttons())
            {
                var pressed = control.isPressed;
                if (pending.TryGetValue(control, out var queue))
                    while (queue.Count > 0)
                        if (queue.Dequeue() != pressed)
                        {
                            pressed = !pressed;
                            break;
                        }
                control.Set(pressed ? 1f : 0f);
            }
            if (pendingPosition.HasValue)
                mouse.position.value = pendingPosition.Value;
            pendingPosition = null;
            mouse.scroll.value = new Vector2(0f, pendingScroll);
            mouse.scrollUp.Set(Math.Max(0f, pendingScroll));
            mouse.scrollDown.Set(Math.Max(0f, -pendingScroll));
            pendingScroll = 0f;

            foreach (var action in enabledActions.ToArray())
                action.Update();
            foreach (var player in players.ToArray())
                player.SendMessages();
        }

        static IEnumerable<ButtonControl> Buttons()
        {
            foreach (var key in keyboard.keys)
                if (!key.Key.StartsWith("digit"))
                    yield return key.Value;
            foreach (var button in mouse.buttons.Values)
                yield return button;
        }

        static void Reset()
        {
            pending.Clear();
            pendingPosition = null;
            pendingScroll = 0f;
            foreach (var control in Buttons())
            {
                control.Set(0f);
                control.Set(0f);
            }
            mouse.position.value = mouse.scroll.value = default;
            foreach (var action in enabledActions.ToArray())
                action.Disable();
            players.Clear();
        }
    }
}
