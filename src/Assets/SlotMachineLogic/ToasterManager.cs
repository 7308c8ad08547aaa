/*
 * Shows queued toasters one at a time. Each one slides from its start position to its end
 * position. When its Duration passes (unless IgnoreDuration is set) or it is dismissed, it slides
 * back and is destroyed, and the next config appears. The timeout is only checked in Update, so
 * Update must be called regularly.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Holoville.HOTween;

namespace Assets.SlotMachineLogic
{
    public class ToasterManager
    {
        public ToasterManager(ToasterView toasterPrefab)
        {
            ToasterPrefab = toasterPrefab;
            ConfigQueue = new List<ToasterConfig>();
        }

        private ToasterView ToasterPrefab { get; set; }

        private List<ToasterConfig> ConfigQueue { get; set; }

        private ToasterConfig Current { get; set; }

        private DateTime StartTime { get; set; }

        private ToasterView LastToaster { get; set; }
    
        /// <summary>
        /// Shows the config at once only when nothing is current.
        /// </summary>
        public void Queue(ToasterConfig config)
        {
            ConfigQueue.Add(config);
            if (Current == null)
            {
                PopNext();
            }
        }

        public void Update()
        {
            if (Current == null)
            {
                return;
            }

            // With IgnoreDuration set, only DismissToaster ends the toaster.
            if (DateTime.UtcNow - StartTime >= Current.Duration && !Current.IgnoreDuration)
            {
                PopNext();
            }
        }

        public void DismissToaster(ToasterConfig toaster)
        {
            // A config still in the queue is removed, and any other config is ignored.
            if (Current == toaster)
            {
                PopNext();
            }
            else if (ConfigQueue.Contains(toaster))
            {
                ConfigQueue.RemoveAt(ConfigQueue.IndexOf(toaster));
            }
        }

        private void PopNext()
        {
            if (LastToaster != null)
            {
                // Current is already null while the previous view slides out, so a PopNext
                // arriving then destroys that view at once.
                if (Current == null)

                {
                    GameObject.Destroy(LastToaster.gameObject);
                    LastToaster = null;
                }
                else
                {
                    // Slides the view back over half a second; on completion the view is destroyed
                    // and PopNext shows the next config.
                    HOTween
                        .To(LastToaster.transform, 0.5f, new TweenParms()
                            .Prop("position", LastToaster.StartPosition)
                            .OnComplete((t) =>
                            {
                                if (LastToaster != null)
                                {
                                    GameObject.Destroy(LastToaster.gameObject);
                                    LastToaster = null;
                                    PopNext();
                                }
                            })
                        );
                }
                // Clearing Current stops Update from timing out again mid-slide, and the return
                // leaves the next config to the completion handler.
                Current = null;
                if (LastToaster != null)
                {
                    return;
                }
            }

            if (ConfigQueue.Count == 0)
            {
                return;
            }

            StartTime = DateTime.UtcNow;

            Current = ConfigQueue[0];
            ConfigQueue.RemoveAt(0);

            ToasterView newToaster = null;

            if (Current.ToasterPrefabOverride != null)
            {
                newToaster = GameObject.Instantiate(Current.ToasterPrefabOverride) as ToasterView;
            }
            else
            {
                newToaster = GameObject.Instantiate(ToasterPrefab) as ToasterView;
            }

            newToaster.Populate(Current);

            if (Current.OnInit != null)
            {
                Current.OnInit(newToaster);
            }

            // Position is set after OnInit, so any position OnInit sets is overwritten before the
            // slide-in.
            newToaster.transform.position = Current.StartPosition;

            HOTween
                .To(newToaster.transform, 0.5f, new TweenParms()
                    .Prop("position", Current.EndPosition)
                );

            LastToaster = newToaster;
        }
    }
}
