/*
 * Keeps one shared registry of bundle security strategies, each identified by an integer flag, and
 * routes bundle bytes through them. Encryption picks a strategy by the caller's flag, while
 * decryption reads the flag from the first four bytes of the data. The registry starts with the
 * pass-through strategy under flag 0, whose encoding only prepends that 4-byte flag.
 */
using System.Collections.Generic;
using UnityEngine;

public class BundleSecurityManager
{
    private List<BundleSecurityStrategy> Securitys = new List<BundleSecurityStrategy>();
    private BundleSecurityManager()
    {
        Register(new NoneBundleSecurityStrategy());
    }

    private static BundleSecurityManager mSecurityMnger = null;
    public static BundleSecurityManager Instance()
    {
        if (mSecurityMnger == null)
            mSecurityMnger = new BundleSecurityManager();

        return mSecurityMnger;
    }

    /// <summary>
    /// A strategy whose flag is already registered is ignored, so the first one registered for a
    /// flag stays in use.
    /// </summary>
    public void Register(BundleSecurityStrategy SecurityStrategy)
    {
        foreach (BundleSecurityStrategy sc in Securitys)
        {
            if (sc.SecurityFlag() == SecurityStrategy.SecurityFlag())
            {
                return; 
            }
        }

        Securitys.Add(SecurityStrategy);
    }

    /// <summary>
    /// Index follows registration order, the same order GetSecurityStrategyNames returns.
    /// </summary>
    public BundleSecurityStrategy GetSecurityStrategyAt(int Index)
    {
        return Securitys[Index];
    }

    public string[] GetSecurityStrategyNames()
    {
        List<string> Names = new List<string>();
        foreach (BundleSecurityStrategy sc in Securitys)
        {
            Names.Add(sc.SecurityStrategyName());
        }

        return Names.ToArray();
    }

    public byte[] Encryptiion(byte[] BundleBytes,int SecurityFlag)
    {
        BundleSecurityStrategy SecurityStrategy = GetSecurityStrategy(SecurityFlag);
        if (SecurityStrategy != null)
        {
            return SecurityStrategy.Encryptiion(BundleBytes);
        }

        // An unknown flag returns the input unchanged, without any flag header.
        Debug.LogError("Security Flag#" + SecurityFlag + " Not Found. Use Unity Standard");

        return BundleBytes;
    }

    public byte[] Decryption(byte[] BundleBytes)
    {
        // Needs at least four bytes, read in the machine's byte order to match GetBytes in the
        // pass-through strategy. An unknown flag returns the data untouched, header included.
        int SecurityFlag = System.BitConverter.ToInt32(new byte[] { BundleBytes[0], BundleBytes[1], BundleBytes[2], BundleBytes[3] }, 0);
        BundleSecurityStrategy SecurityStrategy = GetSecurityStrategy(SecurityFlag);
        if (SecurityStrategy != null)
        {
            return SecurityStrategy.Decryption(BundleBytes);
        }

        return BundleBytes;
    }

    private BundleSecurityStrategy GetSecurityStrategy(int SecurityFlag)
    {
        foreach (BundleSecurityStrategy sc in Securitys)
        {
            if (sc.SecurityFlag() == SecurityFlag)
            {
                return sc;
            }
        }

        return null;
    }

}
public class NoneBundleSecurityStrategy : BundleSecurityStrategy
{
    static private string BundleSecurityName = "None_Bundle_Security";
    static private int BundleSecurityFlag = 0;

    public NoneBundleSecurityStrategy() { }

    public int SecurityFlag()
    {
        return NoneBundleSecurityStrategy.BundleSecurityFlag;
    }
    public string SecurityStrategyName()
    {
        return BundleSecurityName;
    }

    public byte[] Encryptiion(byte[] Bytes)
    {
        // Output is the 4-byte flag followed by the input, so 10 bytes become 14.
        byte[] Magic = System.BitConverter.GetBytes(this.SecurityFlag());
        byte[] Rets = new byte[4 + Bytes.Length];
        System.Array.Copy(Magic, Rets, 4);
        System.Array.Copy(Bytes, 0, Rets, 4, Bytes.Length);

        return Rets;
    }


    public byte[] Decryption(byte[] Bytes)
    {
        // Drops the first four bytes, whatever they hold.
        byte[] RetBytes = new byte[Bytes.Length - 4];
        System.Array.Copy(Bytes, 4, RetBytes, 0, Bytes.Length - 4);

        return RetBytes;
    }

}
