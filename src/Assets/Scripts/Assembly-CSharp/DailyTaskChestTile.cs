using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Token: 0x0200003D RID: 61
public class DailyTaskChestTile : MonoBehaviour
{
    // Token: 0x0600031B RID: 795 RVA: 0x00020A8B File Offset: 0x0001EC8B
    private void OnEnable()
    {
        // isCalendar must not change while the tile is enabled, because OnDisable picks the event
        // to unsubscribe by the same test.
        if (isCalendar)
        {
            GameData.Instance.CalendarDailyTaskCollected += TaskEnded;
        }
        else
        {
            GameData.Instance.DailyTaskCollected += TaskEnded;
        }

        RefreshStatus();
        DailyChestsMainPanel3D.SetActive(true);
    }

    // Token: 0x0600031C RID: 796 RVA: 0x00020AC9 File Offset: 0x0001ECC9
    private void OnDisable()
    {
        // GameData may already be gone. Unity's bool check then skips unsubscribing.
        if (GameData.Instance)
        {
            if (isCalendar)
            {
                GameData.Instance.CalendarDailyTaskCollected -= TaskEnded;
            }
            else
            {
                GameData.Instance.DailyTaskCollected -= TaskEnded;
            }
        }

        // The 3D chest panel stays active while the details panel is open, since that panel shows
        // this tile's chest render texture.
        if (DailyChestsMainPanel3D && !isShowingChestDetails)
        {
            DailyChestsMainPanel3D.SetActive(false);
        }
    }

    // Token: 0x0600031D RID: 797 RVA: 0x00020B04 File Offset: 0x0001ED04
    private void TaskEnded()
    {
        // Unity's == reports a destroyed component as null, so events that still reach a destroyed
        // tile are ignored.
        if (this == null)
        {
            Debug.LogWarning("JONAS TaskEnded == null", null);
            return;
        }

        RefreshStatus();
    }

    // Token: 0x0600031E RID: 798 RVA: 0x00020B20 File Offset: 0x0001ED20
    public void RefreshStatus()
    {
        // Every refresh clears the double-press guard.
        isPress = false;
        if (!isCalendar)
        {
            int num = GameData.Instance.GetDailyTaskChestCollectedTimes();
            // Once collections reach the list length, the last chest repeats. For example, with 3
            // chests and 5 collected, index 2 is used. An empty list gives index -1, and the
            // lookup throws.
            if (dailyTasksDatabase.chestRewardsList.Count <= num)
            {
                num = dailyTasksDatabase.chestRewardsList.Count - 1;
            }

            reward = dailyTasksDatabase.chestRewardsList[num];
        }
        else
        {
            DailyTaskCalendar currentCalendar = dailyTasksDatabase.GetCurrentCalendar();
            if (currentCalendar == null)
            {
                // With no current calendar the tile keeps its previous display.
                return;
            }

            reward = currentCalendar.chestReward;
        }

        chestStatus = GameData.Instance.GetDailyTaskChestCount(isCalendar);
        maxCount = reward.collectTimes;
        // The count is capped at collectTimes so the bar never overfills. For example, 7 of 5
        // shows 5/5.
        if (maxCount < chestStatus)
        {
            chestStatus = maxCount;
        }

        progressText.text = chestStatus + "/" + maxCount;
        progressBar.fillAmount = chestStatus / (float)maxCount;
        // The chest asset is matched by name against rewardID. With no match, chest is null, the
        // 3D models are left as they were, and collecting stops early.
        chest = GameData.Instance.dailyRewardsDatabase.chests.Find((TokenCurrencyChest x) => x.name.Equals(reward.rewardID));
        if (chest)
        {
            for (int i = 0; i < DailyChests3D.Length; i++)
            {
                DailyChests3D[i].SetActive(DailyChests3D[i].name == chest.name3D);
            }
        }

        // A calendar count of -1 hides both panels.
        if (isCalendar && chestStatus == -1)
        {
            claimPanel.SetActive(false);
            progressPanel.SetActive(false);
            return;
        }

        // The claim panel appears only when the count equals collectTimes exactly.
        if (maxCount != chestStatus)
        {
            claimPanel.SetActive(false);
            progressPanel.SetActive(true);
            return;
        }

        claimPanel.SetActive(true);
        progressPanel.SetActive(false);
    }

    // Token: 0x0600031F RID: 799 RVA: 0x00020C8C File Offset: 0x0001EE8C
    public void ClaimButtonPress()
    {
        // This is the same test as the claim panel, so presses before completion are ignored.
        if (maxCount != chestStatus)
        {
            return;
        }

        CollectChest();
    }

    // Token: 0x06000320 RID: 800 RVA: 0x00020C9E File Offset: 0x0001EE9E
    private void CollectChest()
    {
        if (isPress)
        {
            return;
        }

        // isPress blocks repeats until RefreshStatus clears it. If the panel is missing or chest
        // is null, it stays set until the next refresh.
        isPress = true;
        if (ShopManager.Instance != null && ShopManager.Instance.ChestOpeningPanel != null)
        {
            // The config list is replaced before the null check, so a null chest leaves it empty.
            ShopManager.Instance.ChestOpeningPanel.ChestsConfigs = new List<TokenCurrencyChest>();
            if (chest == null)
            {
                return;
            }

            ShopManager.Instance.ChestOpeningPanel.ChestsConfigs.Add(chest);
            if (ShopManager.Instance.ChestOpeningPanel.gameObject != null)
            {
                ShopManager.Instance.ChestOpeningPanel.gameObject.SetActive(true);
                ShopManager.Instance.ChestOpeningPanel.ContinueButtonAction = delegate
                {
                    ChestCollected();
                };
            }
        }
    }

    // Token: 0x06000321 RID: 801 RVA: 0x00020CE1 File Offset: 0x0001EEE1
    private void ChestCollected()
    {
        // The collection is recorded in GameData first, so the refresh reads the new count.
        if (isCalendar)
        {
            GameData.Instance.CollectCalendarTaskChest();
        }
        else
        {
            GameData.Instance.CollectDailyTaskChest();
        }

        RefreshStatus();
    }

    // Token: 0x06000322 RID: 802 RVA: 0x00020D08 File Offset: 0x0001EF08
    public void ShowChestDetails()
    {
        isShowingChestDetails = true;
        ChestDetailsPanel.overrideRenderTexture = chestImage.texture;
        ChestDetailsPanel.OnClose += OnChestDetailClose;
        ChestDetailsPanel.ChestConfig = chest;
        ChestDetailsPanel.IsBuyButtonVisible = false;
        ChestDetailsPanel.gameObject.SetActive(true);
        SWRVE.EventBuilder eventBuilder = new SWRVE.EventBuilder();
        eventBuilder.AddParam("chestName", chest.ChestName);
        SWRVE.SendEvent("dailyReward.clickChestDetails", eventBuilder);
    }

    // Token: 0x06000323 RID: 803 RVA: 0x00020D74 File Offset: 0x0001EF74
    public void OnChestDetailClose()
    {
        isShowingChestDetails = false;
    }

    // Token: 0x0400050D RID: 1293
    public bool isCalendar;

    // Token: 0x0400050E RID: 1294
    public DailyTasks dailyTasksDatabase;

    // Token: 0x0400050F RID: 1295
    public GameObject claimPanel;

    // Token: 0x04000510 RID: 1296
    public GameObject progressPanel;

    // Token: 0x04000511 RID: 1297
    public Image progressBar;

    // Token: 0x04000512 RID: 1298
    public Text progressText;

    // Token: 0x04000513 RID: 1299
    public GameObject MainPanel;

    // Token: 0x04000514 RID: 1300
    public GameObject DailyChestsMainPanel3D;

    // Token: 0x04000515 RID: 1301
    public GameObject[] DailyChests3D;

    // Token: 0x04000516 RID: 1302
    public RawImage chestImage;

    // Token: 0x04000517 RID: 1303
    public ChestDetailsPanelHandler ChestDetailsPanel;

    // Token: 0x04000518 RID: 1304
    private TokenCurrencyChest chest;

    // Token: 0x04000519 RID: 1305
    private DailyRewardChest reward;

    // Token: 0x0400051A RID: 1306
    private int chestStatus;

    // Token: 0x0400051B RID: 1307
    private bool isPress;

    // Token: 0x0400051C RID: 1308
    private bool isShowingChestDetails;

    // Token: 0x0400051D RID: 1309
    private int maxCount = 5;
}
