// Stand-in for Facepunch.Steamworks: the project only imports the namespace.
namespace Facepunch.Steamworks
{
}
