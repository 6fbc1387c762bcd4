using System;
using System.Collections.Generic;
using System.Linq;

internal class StrongCryptoProvider : CryptoProviderBase
{
  private EcuInfo2 ecuInfo;

  protected override EcuInfo2 EcuInfo
  {
    get => this.ecuInfo;
    set => this.ecuInfo = value;
  }

  protected override ProtocolBase.BlockDescriptor[] Descriptors => this.descriptors;

  protected override uint MinVersion => 2148793344;

  protected override uint MaxVersion => 2148793856;

  private readonly ProtocolBase.BlockDescriptor[] descriptors = new ProtocolBase.BlockDescriptor[6]
  {
    new ProtocolBase.BlockDescriptor(StringTable.GetString(5709), 0, 2147483648U, 114688, 2147484416U, false, false, false),
    new ProtocolBase.BlockDescriptor(StringTable.GetString(5701), 1, 2147598336U, 146944, 2147599104U, true, true, true),
    new ProtocolBase.BlockDescriptor(StringTable.GetString(5696), 2, 2147745792U, 1047552, 2147746560U, true, true, true),
    new ProtocolBase.BlockDescriptor(StringTable.GetString(5730), 3, 2148794368U, 785408, 2148794368U, true, true, true),
    new ProtocolBase.BlockDescriptor(StringTable.GetString(5789), 4, 2156396544U, 523264, 2156396544U, true, true, true),
    new ProtocolBase.BlockDescriptor(StringTable.GetString(5545), 5, 2155872256U, 523264, 2155873024U, true, true, true)
  };

  public StrongCryptoProvider(IEcuSession session, EcuProvider provider)
    : base(session, provider)
  {
    this.EcuInfo = provider.EcmEntry;
    this.SetRomDatabase(StringTable.GetString(5540));
  }

  protected override uint SelectProtocolFlags(PackageArchive archive)
  {
    int? nullable = EcuSessionBase.GetOptionalInt(archive);
    if (!nullable.HasValue || nullable.Value < 51000)
      return 2156394752;
    return 2156394960;
  }

  protected override uint ApplyMask(uint value)
  {
    return BytecodeDecoder.RunBytecode(value, BytecodeDecoder.FirstTable);
  }

  protected override byte[] EncryptBlock(byte[] data)
  {
    using (System.Security.Cryptography.AesManaged aesManaged = new System.Security.Cryptography.AesManaged())
    {
      aesManaged.Mode = System.Security.Cryptography.CipherMode.CBC;
      aesManaged.Padding = System.Security.Cryptography.PaddingMode.Zeros;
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

  protected override ProtocolBase.BlockDescriptor[] GetFilteredDescriptors(int? version)
  {
    if (version.HasValue && version.Value >= 51000)
      return ((IEnumerable<ProtocolBase.BlockDescriptor>) this.Descriptors).Where<ProtocolBase.BlockDescriptor>((Func<ProtocolBase.BlockDescriptor, bool>) (descriptor => descriptor.Enabled)).ToArray<ProtocolBase.BlockDescriptor>();
    return ((IEnumerable<ProtocolBase.BlockDescriptor>) this.Descriptors).Where<ProtocolBase.BlockDescriptor>((Func<ProtocolBase.BlockDescriptor, bool>) (descriptor => descriptor.Enabled && descriptor.Name != StringTable.GetString(5473))).ToArray<ProtocolBase.BlockDescriptor>();
  }
}
