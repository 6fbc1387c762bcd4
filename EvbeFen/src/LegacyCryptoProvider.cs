internal class LegacyCryptoProvider : CryptoProviderBase
{
  private EcuInfo2 ecuInfo;

  protected override EcuInfo2 EcuInfo
  {
    get => this.ecuInfo;
    set => this.ecuInfo = value;
  }

  protected override ProtocolBase.BlockDescriptor[] Descriptors => this.descriptors;

  protected override uint MinVersion => 2157968384;

  protected override uint MaxVersion => 2157968896;

  private readonly ProtocolBase.BlockDescriptor[] descriptors = new ProtocolBase.BlockDescriptor[6]
  {
    new ProtocolBase.BlockDescriptor(StringTable.GetString(5512), 0, 2147483648U, 131072, 2147484416U, false, false, false),
    new ProtocolBase.BlockDescriptor(StringTable.GetString(5168), 1, 2155872256U, 130560, 2155873024U, true, false, true),
    new ProtocolBase.BlockDescriptor(StringTable.GetString(5224), 2, 2147614720U, 916480, 2147615488U, true, true, true),
    new ProtocolBase.BlockDescriptor(StringTable.GetString(5218), 3, 2148532224U, 1047552, 2148532224U, true, true, true),
    new ProtocolBase.BlockDescriptor(StringTable.GetString(5306), 5, 2156003328U, 654336, 2156004096U, true, true, true),
    new ProtocolBase.BlockDescriptor(StringTable.GetString(5288), 4, 2156658688U, 1309696, 2156658688U, true, true, true)
  };

  public LegacyCryptoProvider(IEcuSession session, EcuProvider provider)
    : base(session, provider)
  {
    this.EcuInfo = provider.EcmEntry;
    this.SetRomDatabase(StringTable.GetString(5321));
  }

  protected override uint SelectProtocolFlags(PackageArchive archive) => 2156656896;

  protected override uint ApplyMask(uint value)
  {
    return BytecodeDecoder.RunBytecode(value, BytecodeDecoder.SecondTable);
  }

  protected override byte[] EncryptBlock(byte[] data)
  {
    using (System.Security.Cryptography.AesManaged aesManaged = new System.Security.Cryptography.AesManaged())
    {
      aesManaged.Mode = System.Security.Cryptography.CipherMode.CBC;
      aesManaged.Key = new byte[16]
      {
        (byte) 0,
        (byte) 0,
        (byte) 0,
        (byte) 0,
        (byte) 0,
        (byte) 0,
        (byte) 0,
        (byte) 0,
        (byte) 0,
        (byte) 0,
        (byte) 0,
        (byte) 0,
        (byte) 0,
        (byte) 0,
        (byte) 0,
        (byte) 0
      };
      aesManaged.Padding = System.Security.Cryptography.PaddingMode.Zeros;
      aesManaged.IV = new byte[16]
      {
        (byte) 0,
        (byte) 0,
        (byte) 0,
        (byte) 0,
        (byte) 0,
        (byte) 0,
        (byte) 0,
        (byte) 0,
        (byte) 0,
        (byte) 0,
        (byte) 0,
        (byte) 0,
        (byte) 0,
        (byte) 0,
        (byte) 0,
        (byte) 0
      };
      return aesManaged.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
    }
  }
}
