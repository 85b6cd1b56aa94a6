/*
 * Shop settings: items keyed by string, a named offer with integer start and expiry values, and a
 * payment merchant ID.
 */
using System.Collections.Generic;

public class ShopData {
    public Dictionary<string, ShopItem> items;
    public string offerName;
    public int offerStartAt, offerExpireAt;
    public string zarinpalMerchantID;
}
