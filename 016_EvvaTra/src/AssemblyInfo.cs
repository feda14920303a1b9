using Csbehere.AddInInterfaces;

[assembly: AddinMetadata("EvvaTra")]
