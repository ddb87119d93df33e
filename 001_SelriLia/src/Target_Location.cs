namespace SelriLia
{
}
