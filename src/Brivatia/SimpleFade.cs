/*
 * Runs a one-shot screen fade sequence and then removes itself. After delay it fades out, swaps
 * which objects are active once the screen is fully black, holds for blackOutPeriod, then fades
 * back in. Each stage waits on the screen fade manager or on timer, which is reset when a timed
 * stage begins.
 */
using UnityEngine;

namespace brivatia
{
    public class SimpleFade : MonoBehaviour
    {
        enum eState { Start, FadeOut, Black, FadeIn, Done }
        
        [SerializeField] float delay;
        [SerializeField] float fadeOutPeriod = 1;
        [SerializeField] float blackOutPeriod = 1;
        [SerializeField] float fadeInPeriod = 1;
        [Space]
        [SerializeField] GameObject[] enableDuringFade;
        [SerializeField] GameObject[] disableDuringFade;
        
        eState state;
        float timer;

        void Update()
        {
            timer += Time.deltaTime;
            
            switch (state)
            {
                case eState.Start :
                    if (timer >= delay)
                    {
                        AppManagerSomerville.singleton.screenFadeManager.RequestFade(true, fadeOutPeriod);
                        timer = 0;
                        state = eState.FadeOut;
                    }
                    break;
                case eState.FadeOut:
                    // Objects are toggled only once the screen is fully faded out, so the swap is
                    // hidden; they keep that state after the fade.
                    if (AppManagerSomerville.singleton.screenFadeManager.IsCompletelyFadedOut())
                    {
                        for (int i = 0; i < enableDuringFade.Length; i++)
                        {
                            enableDuringFade[i].SetActive(true);
                        }

                        for (int i = 0; i < disableDuringFade.Length; i++)
                        {
                            disableDuringFade[i].SetActive(false);
                        }

                        timer = 0;
                        state = eState.Black;
                    }
                    break;
                case eState.Black:
                    if (timer >= blackOutPeriod)
                    {
                        AppManagerSomerville.singleton.screenFadeManager.RequestFade(false, fadeInPeriod);
                        state = eState.FadeIn;
                    }
                    break;
                case eState.FadeIn:
                    if (AppManagerSomerville.singleton.screenFadeManager.IsCompletelyFadedIn())
                    {
                        state = eState.Done;
                    }
                    break;
                case eState.Done:
                    // Reached only after a full fade in; the component is then handed to
                    // EnsureLegalDestroy.
                    SomervilleUtils.EnsureLegalDestroy(this);
                    break;
            }
        }
    }
}
