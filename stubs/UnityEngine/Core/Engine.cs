// Stand-in for the Unity player loop: the host's entry points (scenes, frames, reset) and the hooks
// through which the stand-in's other parts (physics, input, UI, tweens, GUI) take their turn in a frame.
using System;

namespace UnityEngine
{
    public static class Engine
    {
        // One frame, in this order:
        //   time advances; as many fixed steps as are due (each: FixedUpdate on behaviours, then FixedStep
        //   hooks: physics moves bodies and sends trigger messages, fixed-update tweens);
        //   BeforeUpdate hooks (input devices advance, PlayerInput sends its messages); Update; coroutines;
        //   AfterUpdate hooks (tweens); LateUpdate; AfterLateUpdate hooks (UI panels: layout, pointer
        //   events, repaint); BeforeGui hooks (GUI records cleared, Event.current = Repaint); OnGUI;
        //   deferred destroys.
        internal static event Action FixedStep;
        internal static event Action BeforeUpdate;
        internal static event Action AfterUpdate;
        internal static event Action AfterLateUpdate;
        internal static event Action BeforeGui;
        // Engine.Reset (tests start from nothing): each part clears its static state.
        internal static event Action Resetting;
    }
}
