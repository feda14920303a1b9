using Csbehere.AddInInterfaces;

[assembly: AddinMetadata("Skola")]
