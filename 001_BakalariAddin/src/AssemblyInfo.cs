using Csbehere.AddInInterfaces;

[assembly: AddinMetadata("BakalariAddin")]
