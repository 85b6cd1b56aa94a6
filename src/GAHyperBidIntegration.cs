/*
 * An empty component class with no fields or behaviour.
 */
using GoogleMobileAds.Api;
using UnityEngine;

public class GAHyperBidIntegration : MonoBehaviour
{
}
