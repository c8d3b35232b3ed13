/*
 * Runs a boss by choosing and starting actions from its config. Start clones the config and every
 * action asset so that this boss's state stays separate, initializes them, hooks death to stop the
 * current action, and starts a loop that ticks every 100 ms. On each tick, a dead boss stops its
 * action and leaves the loop, a frozen boss stops its action, and an idle boss with an active
 * player picks an action by weight among those whose conditions all hold.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

public class BossBehaviour : MonoBehaviour
{
    public BossFightConfig BossFightConfig;
    private HealthHandler healthHandler;

    private BossActionContainer currentBossAction;

    protected virtual void Start()
    {
        // Registers a bossinfo console command that prints this boss's actions.
        ConsoleCommandManager.RegisterConsoleCommand("bossinfo", getBossActionsDescription, "Showing boss' actions info. Syntax: bossinfo [detailed]. If detailed argument is specified additional info about actions and conditions parameters is shown.");
        // The cloning must happen before Initialize, so that actions and conditions never change
        // the shared assets.
        BossFightConfig = Instantiate(BossFightConfig);
        for (int i=0; i < BossFightConfig.ActionContainers.Count; i++)
        {
            BossFightConfig.ActionContainers[i].BossAction = Instantiate(BossFightConfig.ActionContainers[i].BossAction);
            BossFightConfig.ActionContainers[i].Initialize(gameObject);
        }
        healthHandler = GetComponent<HealthHandler>();
        healthHandler.addOnDeathCallback(new SimpleCallback(stopCurrentAction));
        StartCoroutine(actionSelectionCoroutine());
    }

    private void OnDisable()
    {
        // Disabling the component ends the selection loop. Enabling it again does not restart the
        // loop, since the loop is started only from Start.
        StopAllCoroutines();
    }

    private IEnumerator actionSelectionCoroutine()
    {
        StatusEffectHandler effectHandler = GetComponent<StatusEffectHandler>();
        while (true)
        {
            if (healthHandler.isDead())
            {
                if(currentBossAction != null)
                {
                    currentBossAction.BossAction.StopAction();
                    currentBossAction = null;
                }
                break;
            }
            // A frozen boss keeps looping, so action selection resumes once the effect ends.
            if (effectHandler && effectHandler.isEffectActive(StatusEffectIds.STATUS_FROZEN))
            {
                if(currentBossAction != null)
                {
                    currentBossAction.BossAction.StopAction();
                    currentBossAction = null;
                }
            }
            else if (currentBossAction == null && LevelController.Instance.player.activeSelf)
            {
                BossActionContainer action = chooseBossAction();
                if(action != null)
                {
                    currentBossAction = action;
                    // This handler clears currentBossAction so the next tick can choose again. It
                    // is added before StartAction because some actions end inside StartAction.
                    action.BossAction.ActionEnded += () => {
                        currentBossAction = null;
                    };
                    action.BossAction.StartAction(gameObject, LevelController.Instance.player);
                    // Conditions learn that the action was used only after it has started.
                    action.NotifyConditions();
                }
            }
            yield return CoroutineUtils.General.WaitFor100Ms;
        }
    }

    private BossActionContainer chooseBossAction()
    {
        List<BossActionContainer> availableBossActions = new List<BossActionContainer>();
        for (int i = 0; i < BossFightConfig.ActionContainers.Count; i++)
        {
            if (BossFightConfig.ActionContainers[i].AreAllConditionsMet(gameObject))
            {
                availableBossActions.Add(BossFightConfig.ActionContainers[i]);
            }
        }

        if (availableBossActions.Count > 0)
        {
            int chosenIndex = pickRandomActionIndex(availableBossActions);
            return availableBossActions[chosenIndex];
        }
        return null;
    }

    /// <summary>
    /// Makes a weighted pick. With weights 1 and 3 the sum is 4, and a roll of 2.5 passes 1 and
    /// stops at 4, which chooses index 1. If every weight is 0, the roll is 0 and index 0 is
    /// chosen.
    /// </summary>
    private int pickRandomActionIndex(List<BossActionContainer> bossActions)
    {
        float frequencySum = 0;
        for (int i = 0; i < bossActions.Count; i++)
        {
            frequencySum += bossActions[i].Frequency;
        }

        float randNum = UnityEngine.Random.Range(0, frequencySum);
        float currFrequencySum = 0;

        int chosenIndex = 0;

        for (int i = 0; i < bossActions.Count; i++)
        {
            currFrequencySum += bossActions[i].Frequency;
            if (currFrequencySum >= randNum)
            {
                chosenIndex = i;
                break;
            }
        }
        return chosenIndex;
    }

    private void getBossActionsDescription(string detailedInfo)
    {
        StringBuilder bossInfoBuilder = new StringBuilder();
        bossInfoBuilder.AppendLine("===========BOSS INFO===========");
        bossInfoBuilder.AppendLine();

        for (int i=0; i < BossFightConfig.ActionContainers.Count; i++)
        {
            BossActionContainer actionContainer = BossFightConfig.ActionContainers[i];
            bossInfoBuilder.Append("Action name: ");
            bossInfoBuilder.AppendLine(actionContainer.BossAction.ToString());

            // Any argument other than exactly "detailed" prints only the action names and
            // conditions.
            if (detailedInfo.Equals("detailed"))
            {

                // The public fields of the concrete action type are read through reflection and
                // printed with ToString.
                FieldInfo[] fields = actionContainer.BossAction.GetType().GetFields().Where(f => f.IsPublic).ToArray();

                foreach (FieldInfo field in fields)
                {
                    bossInfoBuilder.Append(field.Name).Append(": ");
                    bossInfoBuilder.AppendLine(field.GetValue(actionContainer.BossAction).ToString());
                }
            }

            for (int j = 0; j < actionContainer.ActionConditions.Count; j++)
            {
                ActionCondition condition = actionContainer.ActionConditions[j];
                bossInfoBuilder.Append($"Condition {j}: ");
                bossInfoBuilder.AppendLine(condition.ToString());
            }
            bossInfoBuilder.AppendLine();
        }
        Debug.Log(bossInfoBuilder.ToString());
    }

    private void stopCurrentAction()
    {
        if (currentBossAction != null)
        {
            currentBossAction.BossAction.StopAction();
        }
    }

    public void AnimationEvent(string param)
    {
        // Animation events are forwarded to the running action and are dropped when no action is
        // running.
        if (currentBossAction != null && currentBossAction.BossAction != null)
        {
            currentBossAction.BossAction.AnimationEvent(param);
        }
    }
}
