// The namespaces 015's Requeter.cs names in its usings: the workplace takes the enums of the bulk
// meter tasks from that file and builds none of the classes of these namespaces.
namespace Protocols2.IEC10x.IEC101 { }
namespace Protocols2.IEC10x.IEC104 { }
namespace RocketInit { }
