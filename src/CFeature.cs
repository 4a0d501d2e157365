/*
 * Holds a character's appearance and equipment choices as strings, plus a helmet flag; it has no
 * behavior of its own.
 */
using UnityEngine;

public class CFeature
{
    public CFeature()
    {
        Gender = string.Empty;
        FaceType = string.Empty;
        HairStyle = string.Empty; 
        HairColor = string.Empty;
        ArmorId = string.Empty;
        WeaponId = string.Empty;
        IsHelmet = false;
        CostumeId = string.Empty;
    }

    public string Gender { get; set; }
    public string FaceType { get; set; }
    public string HairStyle { get; set; }
    public string HairColor { get; set; }
    public string ArmorId { get; set; }
    public string WeaponId { get; set; }
    /// <summary>
    /// The constructor leaves this and the next three ids unset, so they start as null rather than
    /// empty like the other strings.
    /// </summary>
    public string EarringId { get; set; }
    public string NecklaceId { get; set; }
    public string BraceletId { get; set; }
    public string RingId { get; set; }

    public bool IsHelmet { get; set; }

    public string CostumeId { get; set; }
}
