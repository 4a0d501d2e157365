/*
 * Keeps int, float, double, bool and string values in memory as salted, Base64-encoded text plus a
 * mirrored checksum string, so no field holds the plain value. Each setter draws a fresh random
 * salt through ACUtil, mixes it into the value, UTF-8 encodes and Base64-encodes the text, and
 * stores a MakeSCS checksum of the result. Numbers have the salt added. Other types have random
 * characters prepended. Each getter returns a default when unset, logs an error if the checksum no
 * longer matches, then decodes and removes the salt. ACUtil's random helpers share one counter, so
 * seeds taken within the same tick still differ.
 */
using UnityEngine;
using System;
using System.Text;

public struct ACInt {
    /// <summary>
    /// Chaining to this() zeroes every field first, which a struct constructor must do before it
    /// can call the value setter.
    /// </summary>
    public ACInt(int v) : this() { value = v; }
    int salt;
    string scs;
    string _value;
    public int value {
        get {
            // A default ACInt has a null _value, so it reads as 0 without consulting the checksum.
            if(StringExtension.IsNullOrEmpty(_value))
                return 0;
            if(!ACUtil.CompareSCS(scs, _value)) TELSAVAN.LogError("Detected Memory Hack!!!");
            byte[] decbuff = Convert.FromBase64String(_value);
            string decvalue = Encoding.UTF8.GetString(decbuff);
            // Example: setting 10 with salt 400000 stores the Base64 of "400010"; reading decodes
            // that text and subtracts 400000 to give 10.
            return (Convert.ToInt32(decvalue) - salt);
        }
        set {
            // The upper bound is exclusive, so the salt lies in 395789..9735172; a new salt on
            // every write changes the stored text even when the same value is written again.
            salt = ACUtil.SystemRandom(395789, 9735173);
            _value = Convert.ToBase64String(Encoding.UTF8.GetBytes((value + salt).ToString()));
            scs = ACUtil.MakeSCS(_value);
        }
    }
}

public struct ACFloat {
    public ACFloat(float v) : this() { value = v; }
    float mv;
    int salt;
    string scs;
    string _value;
    public float value {
        get {
            if(StringExtension.IsNullOrEmpty(_value))
                return 0f;
            if(!ACUtil.CompareSCS(scs, _value)) TELSAVAN.LogError("Detected Memory Hack!!!");
            byte[] decbuff = Convert.FromBase64String(_value);
            string decvalue = Encoding.UTF8.GetString(decbuff);
            return (Convert.ToSingle(decvalue) - salt);
        }
        set {
            salt = ACUtil.SystemRandom(135, 7573);
            float result = value + salt;
            _value = Convert.ToBase64String(Encoding.UTF8.GetBytes(result.ToString()));
            scs = ACUtil.MakeSCS(_value);
        }
    }
}

public struct ACDouble {
    public ACDouble(double v) : this() { value = v; }
    string salt;
    string scs;
    string _value;
    public double value {
        get {
            // Here the salt, not _value, marks an unset struct, so a default ACDouble reads as 0.
            if(StringExtension.IsNullOrEmpty(salt))
                return 0;
            if(!ACUtil.CompareSCS(scs, _value)) TELSAVAN.LogError("Detected Memory Hack!!!");
            byte[] decbuff = Convert.FromBase64String(_value);
            string result = Encoding.UTF8.GetString(decbuff);
            return Convert.ToDouble(result.Replace(salt, string.Empty));
        }
        set {
            // The salt is 4 to 8 random characters, because the upper bound is exclusive; it is
            // prepended to the value's text and stripped again with Replace on read.
            salt = ACUtil.CharRandom(ACUtil.SystemRandom(4, 9));
            _value = Convert.ToBase64String(Encoding.UTF8.GetBytes(salt + value.ToString()));
            scs = ACUtil.MakeSCS(_value);
        }
    }
}

public struct ACBool {
    public ACBool(bool v) : this() { value = v; }
    string salt;
    string scs;
    string _value;
    public bool value {
        get {
            if(StringExtension.IsNullOrEmpty(salt))
                return false;
            if(!ACUtil.CompareSCS(scs, _value)) TELSAVAN.LogError("Detected Memory Hack!!!");
            byte[] decbuff = Convert.FromBase64String(_value);
            string result = Encoding.UTF8.GetString(decbuff);
            return Convert.ToBoolean(result.Replace(salt, string.Empty));
        }
        set {
            salt = ACUtil.CharRandom(ACUtil.SystemRandom(4, 9));
            _value = Convert.ToBase64String(Encoding.UTF8.GetBytes(salt+value.ToString()));
            scs = ACUtil.MakeSCS(_value);
        }
    }
}

public struct ACString {
    string salt;
    string scs;
    string _value;
    public string value {
        get {
            if(StringExtension.IsNullOrEmpty(salt))
                return string.Empty;
            if(!ACUtil.CompareSCS(scs, _value)) TELSAVAN.LogError("Detected Memory Hack!!!");
            byte[] decbuff = Convert.FromBase64String(_value);
            string result = Encoding.UTF8.GetString(decbuff);
            return Convert.ToString(result.Replace(salt, string.Empty));
        }
        set {
            salt = ACUtil.CharRandom(ACUtil.SystemRandom(4, 9));
            _value = Convert.ToBase64String(Encoding.UTF8.GetBytes(salt+value.ToString()));
            scs = ACUtil.MakeSCS(_value);
        }
    }
}

public class ACUtil  {
    
    static int u = 0;
    /// <summary>
    /// Maps each character code c to 255 - c; Base64 text is ASCII, so for example code 65 becomes
    /// 190 and the mapping can be undone exactly.
    /// </summary>
    public static string MakeSCS(string v) {
        int i;
        char[] scs = new char[v.Length];
        for (int k = 0; k < v.Length; k++) {
            i = (int)v[k];
            scs[k] = (char)(255 - i);
        }
        return new string(scs);
    }
    
    /// <summary>
    /// Applying 255 - c a second time restores the original text, so the result is true only while
    /// scs and value were written together; changing either one alone makes them differ.
    /// </summary>
    public static bool CompareSCS(string scs, string value) {
        int i;
        char[] scsbuff = new char[scs.Length];
        for (int k = 0; k < scs.Length; k++) {
            i = (int)scs[k];
            scsbuff[k] =  (char)(255 - i);
        }
        string deScs = new string(scsbuff);
        if (deScs == value) return true;
        return false;
    }
    
    /// <summary>
    /// Adds a rising counter to the low 32 bits of the current tick count, so Random instances
    /// created within the same tick still get different seeds.
    /// </summary>
    public static int RandomSeed() {
        u = u + 1;
        if (u > int.MaxValue){
            u = 0;
        }
        return (int)DateTime.Now.Ticks + u;
    }
    
    public static int SystemRandom(int start, int end) {
        System.Random r = new System.Random(RandomSeed());
        return r.Next(start, end);
    }
    
    public static string CharRandom(int num) {
        System.Random r = new System.Random(RandomSeed());
        char[] chrs = new char[num];
        for (int i = 0; i < num; i++)
            chrs[i] = (char)r.Next(0x41, 0x7E);
        return new string(chrs);
    }
}
