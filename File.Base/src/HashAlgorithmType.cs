namespace File.Base;

/// <summary>
/// 混编哈希计算类型
/// </summary>
public enum HashAlgorithmType
{
    /// <summary>
    /// CRC32
    /// </summary>
    CRC32,

    /// <summary>
    /// 64字节
    /// </summary>
    SHA512,

    /// <summary>
    /// 48字节 
    /// </summary>
    SHA384,


    /// <summary>
    /// SHA256 (32字节)
    /// </summary>
    SHA256,
    /// <summary>
    /// SHA1 (20字节)
    /// </summary>
    SHA1,
    /// <summary>
    /// MD5 (16字节)
    /// </summary>
    MD5,
}
