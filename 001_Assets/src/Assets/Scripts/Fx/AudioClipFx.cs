/*
 * Plays the sibling AudioSource as an FX node: Awake caches the source, initialization turns the
 * clip into the node's intrinsic duration, start rewinds and plays, and stop halts playback at
 * once.
 */
using UnityEngine;

namespace BrisaTec.Ccg
{
    [RequireComponent(typeof(AudioSource))]
    public class AudioClipFx : FxNode
    {
        private AudioSource audioSource;

        protected override bool OnInitializeNode()
        {
            if (audioSource)
            {
                if (!audioSource.clip)
                {
                    XDebug.LogWarning("Null audio clip: {0}", audioSource.gameObject.name);
                    return false;
                }
                // A looping clip reports -1, which FxNode's end-time resolution treats as
                // infinite; a 2.5 s one-shot clip yields 2.5.
                IntrinsicDuration = audioSource.loop ? -1 : audioSource.clip.length;
            }
            return true;
        }

        protected override void OnStartFx()
        {
            if (audioSource != null)
            {
                audioSource.time = 0;
                audioSource.Play();
            }
        }

        protected override bool OnStopFx(bool hardStop)
        {
            if (audioSource != null)
            {
                audioSource.Stop();
            }
            return true;
        }

        public void Awake()
        {
            this.audioSource = GetComponent<AudioSource>();
        }
    }
}
