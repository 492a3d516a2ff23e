/*
 * Moves a chest to the controller's reward display point, then reveals its items one at a time,
 * one per pointer press. Open stores the items and callback and starts the move. It also sets a
 * CrucibleReward modal state that carries node.DestroyChest. Pointer input is subscribed only once
 * the move finishes. Each press hides the previous reward wrapper and spawns the next one, but
 * presses are ignored until that wrapper reports back through OnItemAnimated. A press after the
 * last item hides the last wrapper, clears the modal state, unsubscribes and runs the callback.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrisaTec.Ccg
{
    public class CrucibleChest : MonoBehaviour
    {
        public Transform ItemSpawnTarget;

        private CrucibleController controller;
        private CrucibleNode node;
        private List<Item> items;
        /// <summary>
        /// Position of the next item to reveal; once it reaches items.Count the next press closes
        /// the chest instead.
        /// </summary>
        private int itemIndex = 0;
        /// <summary>
        /// Set when a wrapper is spawned and cleared by OnItemAnimated, so presses during a reveal
        /// animation are dropped rather than skipping items.
        /// </summary>
        private bool animatingItem = false;
        private CrucibleChestRewardWrapper rewardWrapper;
        private System.Action callback;

        /// <summary>
        /// Must run before Open, which reads controller.RewardTarget,
        /// controller.NodeRewardToDisplayTime and node.
        /// </summary>
        public void Initialize(CrucibleController controller, CrucibleNode node)
        {
            this.controller = controller;
            this.node = node;
        }

        /// <summary>
        /// Removes the handler in case the chest is destroyed before the closing press unsubscribes
        /// it; the null check covers the input singleton already being gone.
        /// </summary>
        private void OnDestroy()
        {
            if (InputController.Instance != null)
            {
                InputController.Instance.OnPointerDown -= OnPointerDown;
            }
        }

        public void Open(List<Item> items, System.Action callback)
        {
            this.items = items;
            this.callback = callback;

            AnimPath.Animate(gameObject, new AnimPath.Node[]
            {
                new AnimPath.Node(controller.RewardTarget.position, controller.RewardTarget.rotation, controller.NodeRewardToDisplayTime),
            }, onReachedDisplayTarget);

            ModalStates.Instance.Set(ModalState.CrucibleReward, this, node.DestroyChest);
        }

        private void onReachedDisplayTarget()
        {
            // Subscribing here rather than in Open means presses made while the chest is still
            // flying to the display point are not counted.
            InputController.Instance.OnPointerDown += OnPointerDown;
        }

        private void OnPointerDown(object sender, System.EventArgs args)
        {
            // Example with two items: the first press shows item 0, the second shows item 1, and
            // the third takes the closing branch. A null list closes on the first press.
            if (items != null && itemIndex < items.Count)
            {
                if (!animatingItem)
                {
                    if (rewardWrapper != null)
                    {
                        rewardWrapper.Hide();
                    }

                    var item = items[itemIndex];
                    ++itemIndex;

                    rewardWrapper = Instantiate(GameDatabase.Instance.prefabs.CrucibleChestRewardWrapper, ItemSpawnTarget, false);

                    var target        = rewardWrapper.Reward;
                    animatingItem     = true;
                    var name          = string.Empty;
                    GameObject prefab = null;

                    // The item type picks both the localized label and the prefab spawned under
                    // the wrapper's Reward transform.
                    if (item.ItemTypeGuid == Item.Gold)
                    {
                        name   = Localization.Get("Crucible_RewardGold");
                        prefab = Instantiate(GameDatabase.Instance.prefabs.CrucibleChestRewardGold, target, false);
                    }
                    else if (item.ItemTypeGuid == Item.CoreBoosterPack)
                    {
                        name   = Localization.Get("Crucible_RewardCorePack");
                        prefab = Instantiate(GameDatabase.Instance.prefabs.CrucibleChestRewardCorePack, target, false);
                    }

                    // The wrapper's Reward is replaced with the spawned prefab's transform, and
                    // OnItemAnimated is what lets the next press through.
                    rewardWrapper.Initialize(prefab.transform, name, item.Quantity, OnItemAnimated);
                }
            }
            else
            {
                if (rewardWrapper != null)
                {
                    rewardWrapper.Hide();
                }

                // Ends the CrucibleReward modal state set in Open before control goes back through
                // the callback.
                ModalStates.Instance.Clear(ModalState.CrucibleReward);
                InputController.Instance.OnPointerDown -= OnPointerDown;
                if (callback != null)
                {
                    callback();
                }
            }
        }

        private void OnItemAnimated()
        {
            animatingItem = false;
        }
    }
}
