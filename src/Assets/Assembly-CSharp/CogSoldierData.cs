/*
 * Unit data used as soldier data, adding no fields or behavior.
 */
using System;

[Serializable]
public class CogSoldierData : CogUnitData
{
}
