/*
 * Plays the animation of stars flying into the campaign chest after a mission. It fans out one
 * star per star just earned, pops them in one by one, moves them onto the chest, punches the chest
 * and the count text and emits particles. When it finishes it invokes StarsAddingAnimEnded, which
 * the reward panel uses to update its count.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class ChapterChestStarsAnimation : MonoBehaviour
{
    public List<Transform> StarsParents;
    public List<Transform> StarsIcons;
    public GameObject Chest3D;
    public ParticleSystem ChestParticles;
    public GameObject StarsAmountText;
    public Action StarsAddingAnimEnded;

    private float initialStarScale;

    public void Awake()
    {
        // The animation scales icons down to zero, so the first icon's starting x scale is kept as
        // the shared target scale.
        initialStarScale = StarsIcons[0].localScale.x;
    }

    public void OnEnable()
    {
        var addedStars = GameData.Instance.LastMissionStarsObtained;
        var nextStarOffset = 35f;
        // Centres the fan: with 35° between stars, three stars get angles 35, 0 and −35 around the
        // chest. StarsParents needs at least as many entries as stars earned.
        var firstStarOffset = nextStarOffset * (addedStars - 1);

        // Setting the stars' offsets.
        for (int i = 0; i < addedStars; i++)
        {
            StarsParents[i].localRotation = Quaternion.Euler(0, 0, (-nextStarOffset * i) + (firstStarOffset * 0.5f));
        }

        // Resetting the stars' rotation.
        for (int i = 0; i < StarsIcons.Count; i++)
        {
            // Resets world rotation so the icons stay upright despite their rotated parents.
            StarsIcons[i].rotation = Quaternion.identity;
        }

        // Enabling stars depending on the amount that the player gained.
        for (int i = 0; i < StarsParents.Count; i++)
        {
            bool isInAddedStarsRange = (i < addedStars);
            StarsParents[i].gameObject.SetActive(isInAddedStarsRange);
        }

        if (addedStars > 0 && StarsParents.Count > 0)
        {
            StartCoroutine(animateStars(addedStars));
        }
    }

    private IEnumerator animateStars(int amountOfAnimatedStars)
    {
        // STAR SPAWN ANIMATION
        for (int i = 0; i < StarsIcons.Count; i++)
        {
            var isInAddedStarsRange = i < amountOfAnimatedStars;

            if (isInAddedStarsRange)
            {
                iTween.Stop(StarsIcons[i].gameObject);
                // Each star starts 120 units above its parent at zero scale and grows in,
                // staggered 0.2 s apart.
                StarsIcons[i].transform.localPosition = new Vector3(0, 120, 0);
                StarsIcons[i].transform.localScale = new Vector3(0, 0, 0);

                // Stars scale effect when instantiated
                iTween.ScaleTo(StarsIcons[i].gameObject, new Hashtable()
                    {
                        {"scale",  new Vector3(1f,1f,1f) * initialStarScale},
                        {"time", 0.4f},
                        {"islocal", true},
                        {"easetype", iTween.EaseType.easeOutBack},
                        {"delay", i * 0.2f}
                    });
            }
        }

        // Leaves time for the staggered pop-ins before the stars fly to their parents' origins.
        yield return CoroutineUtils.General.WaitFor1500Ms;

        for (int i = 0; i < StarsIcons.Count; i++)
        {
            var isInAddedStarsRange = i < amountOfAnimatedStars;

            if (isInAddedStarsRange)
            {
                // Tween "from star to desired position"
                iTween.MoveTo(StarsIcons[i].gameObject, new Hashtable()
                    {
                        {"position", new Vector3(0,0,0)},
                        {"time", 0.5f},
                        {"delay", i * 0.07f},
                        {"islocal", true},
                        {"easetype", iTween.EaseType.easeInOutBack}
                    });
            }
        }

        yield return CoroutineUtils.General.WaitFor300Ms;

        // The chest punch lasts 0.7 s and the count text's 1.4 s, both starting as the stars
        // arrive.
        iTween.PunchScale(Chest3D, new Vector3(0.5f, 0.5f, 0.5f), 0.7f);
        iTween.PunchScale(StarsAmountText, new Vector3(0.5f, 0.5f, 0.5f), 1.4f);
        ChestParticles.Emit(30);

        yield return CoroutineUtils.General.WaitFor200Ms;

        if (StarsAddingAnimEnded != null)
        {
            StarsAddingAnimEnded();
        }
    }
}
