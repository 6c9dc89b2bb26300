/*
 * Names a trust tier and the minimum trust value it starts at.
 */
using UnityEngine;

/// 신뢰도 티어 정의
[System.Serializable]
public struct TrustTier
{
    public string tierName;
    public int minTrust;

    public TrustTier(string name, int min) { tierName = name; minTrust = min; }
}
