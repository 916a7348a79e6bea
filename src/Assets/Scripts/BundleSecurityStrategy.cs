/*
 * Declares a pluggable bundle encryption scheme: a matching flag, a name, and paired byte-array
 * transforms.
 */
using System.Security.Cryptography;

public interface BundleSecurityStrategy
{
	int SecurityFlag();	// 验证是否为该加密类型
	
	string SecurityStrategyName();	// 加密类型名称
	
	byte[] Encryptiion(byte[] Bytes);	// 加密策略方法
	
	byte[] Decryption(byte[] Bytes);	// 解密策略方法
}
