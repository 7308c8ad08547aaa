/*
 * Holds one toaster's settings: text, sprite name, display time, slide-in start and end positions,
 * an optional prefab override and a callback that receives the new view after it is filled in.
 */
using UnityEngine;
using System;

namespace Assets.SlotMachineLogic
{
    public class ToasterConfig
    {
        public ToasterConfig()
        {
            IgnoreDuration = false;
        }

        public string Title { get; set; }

        public string Description { get; set; }

        public string Image { get; set; }

        public TimeSpan Duration { get; set; }

        public Vector3 StartPosition { get; set; }

        public Vector3 EndPosition { get; set; }

        public bool IgnoreDuration { get; set; }

        public ToasterView ToasterPrefabOverride { get; set; }

        public Action<ToasterView> OnInit { get; set; }

    }
}
