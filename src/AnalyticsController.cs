/*
 * Turns game events into GameAnalytics calls through static helpers, building event IDs from
 * strings and enum names.
 */
using UnityEngine;
using GameAnalyticsSDK;

public class AnalyticsController
{
  public enum GameResource
  {
    Coin,
    Level,
    SelectedCue
  }

  public enum ResourceItemType
  {
    IAP,
    ADs,
    Minigames,
    Battle,
    Shop
  }

  public enum ResourceItemID
  {
    CoinPack,
    DailyReward,
    WheelOfFortune,
    LuckyShot,
    WinReward,
    PlayCityCost,
    ShopCuestick
  }

  public static void LogInAppPurchase(ShopItem item, string cartType = "Shop")
  {
    GameAnalytics.NewBusinessEvent("USD", item.costs["real"] / 10, item.category, item.id, cartType);
  }

  public static void LogShopItemPurchase(string itemId, int price)
  {
    GameAnalytics.NewDesignEvent("ShopItemPurchase:" + itemId, price);
  }

  public static void LogChatSend(int chatId)
  {
    GameAnalytics.NewDesignEvent("ChatSend:ChatID_" + chatId);
  }

  public static void LogGameResource(GameResource resourceName, int currentValue)
  {
    // The enum name becomes part of the event ID, e.g. "GameResource:Coin".
    GameAnalytics.NewDesignEvent("GameResource:" + resourceName, currentValue);
  }

  public static void LogCoinChange(int changeAmount, ResourceItemType itemType, ResourceItemID itemID)
  {

    // A positive change is logged as a source and anything else as a sink, always with a
    // non-negative amount: -50 gives a Sink of 50, and 0 gives a Sink of 0.
    GameAnalytics.NewResourceEvent(changeAmount > 0 ? GAResourceFlowType.Source : GAResourceFlowType.Sink,
      "Coin", Mathf.Abs(changeAmount), itemType.ToString(), itemID.ToString());
  }

  /// <summary>
  /// Each step after the first completes the previous step and then starts the new one, so 3 gives
  /// Complete "Step-2" then Start "Step-3"; zero or negative steps log nothing.
  /// </summary>
  public static void LogTutorialStep(int stepNum)
  {
    if (stepNum == 1)
      GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, "Tutorial", ("Step-" + stepNum));
    else if (stepNum > 1)
    {
      GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, "Tutorial", "Step-" + (stepNum - 1));
      GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, "Tutorial", "Step-" + stepNum);
    }
  }

}
