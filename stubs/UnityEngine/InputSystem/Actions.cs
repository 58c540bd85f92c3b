// Stand-in for the Input System's actions: an asset read from .inputactions JSON, actions evaluated each frame from
// their bindings, and the InputValue that PlayerInput messages carry.
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class InputActionAsset : ScriptableObject
    {
        internal readonly List<InputAction> actions = new();
        string json;

        public static InputActionAsset FromJson(string json)
        {
            var asset = CreateInstance<InputActionAsset>();
            asset.json = json;
            using var document = JsonDocument.Parse(json, new JsonDocumentOptions
                { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            var root = document.RootElement;
            asset.name = Text(root, "name");
            foreach (var map in root.GetProperty("maps").EnumerateArray())
            {
                var mapName = Text(map, "name");
                // Only an action's name, type, expected control type and interactions are read, so
                // its processors and initial state check in the JSON are ignored here, though the
                // Input System applies them.
                foreach (var action in map.GetProperty("actions").EnumerateArray())
                    asset.actions.Add(new InputAction(mapName, Text(action, "name"), Text(action, "type"),
                        Text(action, "expectedControlType"), Text(action, "interactions")));
                InputAction.Binding composite = null;
                // Binding processors, interactions and groups are ignored, and every composite is
                // read as a 2D vector of up/down/left/right parts, whatever composite type the
                // JSON names.
                foreach (var binding in map.GetProperty("bindings").EnumerateArray())
                {
                    var action = asset.FindAction(mapName + "/" + Text(binding, "action"), true);
                    var path = Text(binding, "path");
                    if (Flag(binding, "isPartOfComposite"))
                        composite.parts[Text(binding, "name")] = InputHost.Control(path);
                    else if (Flag(binding, "isComposite"))
                        action.bindings.Add(composite = new InputAction.Binding { parts = new() });
                    else
                        action.bindings.Add(new InputAction.Binding { control = InputHost.Control(path) });
                }
            }
            return asset;
        }

        static string Text(JsonElement element, string property) =>
            element.TryGetProperty(property, out var value) ? value.GetString() : "";

        static bool Flag(JsonElement element, string property) =>
            element.TryGetProperty(property, out var value) && value.GetBoolean();

        // PlayerInput gives a further player its own copy of an asset already in use.
        internal InputActionAsset Clone() => FromJson(json);

        // By action name or "map/action", ignoring case.
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            // Only names are matched, so an action ID in braces, which the Input System also
            // accepts, finds nothing in this stub.
            var found = actions.Find(action => string.Equals(action.name, actionNameOrId, StringComparison.OrdinalIgnoreCase)
                || string.Equals(action.map + "/" + action.name, actionNameOrId, StringComparison.OrdinalIgnoreCase));
            if (found == null && throwIfNotFound)
                throw new ArgumentException($"No action '{actionNameOrId}' in '{name}'");
            return found;
        }

        public void Enable() => actions.ForEach(action => action.Enable());
        public void Disable() => actions.ForEach(action => action.Disable());
    }

    public class InputAction
    {
        internal sealed class Binding
        {
            internal ButtonControl control;
            // A 2D vector composite: parts up/down/left/right, read as DigitalNormalized.
            internal Dictionary<string, ButtonControl> parts;

            internal object Read(out float actuation)
            {
                if (parts == null)
                    return actuation = control.value;
                var vector = new Vector2(Part("right") - Part("left"), Part("up") - Part("down"));
                if (vector != Vector2.zero)
                    vector = vector.normalized;
                actuation = vector.magnitude;
                return vector;
            }

            float Part(string part) => parts.TryGetValue(part, out var partControl) ? partControl.value : 0f;
        }

        internal readonly string map;
        readonly bool button, vector;
        // Press interaction behavior: 0 press only (also without an interaction), 1 release only, 2 press and release.
        readonly int behavior;
        internal readonly List<Binding> bindings = new();
        internal object value, sent;
        internal bool send;
        bool pressed, wasPressed, wasReleased;

        internal InputAction(string map, string name, string type, string expectedControlType, string interactions)
        {
            this.map = map;
            this.name = name;
            button = type == "Button";
            vector = expectedControlType == "Vector2";
            // Only the behavior parameter of a press interaction is read, so hold, tap and other
            // interactions act as a plain press here, unlike the Input System.
            var at = interactions.IndexOf("behavior=", StringComparison.Ordinal);
            behavior = at < 0 ? 0 : interactions[at + 9] - '0';
            Reset();
        }

        public string name { get; }
        public bool enabled { get; private set; }

        public void Enable()
        {
            if (enabled)
                return;
            enabled = true;
            InputHost.enabledActions.Add(this);
            // Buttons have no initial state check: a key already held when enabled is not a press.
            if (button)
            {
                Update();
                wasPressed = send = false;
            }
        }

        public void Disable()
        {
            enabled = false;
            InputHost.enabledActions.Remove(this);
            Reset();
        }

        void Reset()
        {
            value = sent = vector ? Vector2.zero : 0f;
            pressed = wasPressed = wasReleased = send = false;
        }

        // The binding actuated most wins, as in the Input System's conflict resolution.
        internal void Update()
        {
            var actuation = -1f;
            foreach (var binding in bindings)
            {
                var read = binding.Read(out var amount);
                if (amount > actuation)
                {
                    actuation = amount;
                    value = read;
                }
            }
            var now = actuation >= .5f;
            wasPressed = now && !pressed;
            wasReleased = !now && pressed;
            pressed = now;
            // Buttons trigger on press and/or release as their interaction says; values and pass-throughs on
            // every change, back to zero included.
            send = button ? wasPressed && behavior != 1 || wasReleased && behavior != 0 : !value.Equals(sent);
            sent = value;
        }

        public bool WasPressedThisFrame() => wasPressed;
        public bool WasReleasedThisFrame() => wasReleased;
        public bool IsPressed() => pressed;
    }

    public class InputValue
    {
        readonly object value;

        internal InputValue(object value) => this.value = value;

        public TValue Get<TValue>() where TValue : struct => (TValue)value;
        public bool isPressed => Get<float>() >= .5f;
    }
}
