using Csbehere.AddInInterfaces;

[assembly: AddinMetadata("SolAddin")]
