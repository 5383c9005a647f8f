namespace Autodesk.Derivatives.Client.Bubble
{
}
