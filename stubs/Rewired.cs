// Stand-in for Rewired's Player, which can't be had here. The host presses an action for the
// current frame; GetButtonDown reports it during that frame only.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public class Player
    {
        /// <summary>The game's ids for the UI actions that the plug-in and the game's menus read.</summary>
        static readonly Dictionary<string, int> actionIds = new Dictionary<string, int>
        {
            ["UIHorizontal"] = 13, ["UISubmit"] = 14, ["UICancel"] = 15,
        };

        readonly Dictionary<int, int> pressedFrames = new Dictionary<int, int>();
        readonly Dictionary<int, int> negativePressedFrames = new Dictionary<int, int>();

        public void Press(string actionName, bool negative = false) =>
            (negative ? negativePressedFrames : pressedFrames)[actionIds[actionName]] = Time.frameCount;

        public bool GetButtonDown(int actionId) => IsThisFrame(pressedFrames, actionId);

        public bool GetButtonDown(string actionName) => GetButtonDown(actionIds[actionName]);

        public bool GetNegativeButtonDown(int actionId) => IsThisFrame(negativePressedFrames, actionId);

        static bool IsThisFrame(Dictionary<int, int> frames, int actionId) =>
            frames.TryGetValue(actionId, out var frame) && frame == Time.frameCount;
    }
}
