/*
 * Marks a field with an addressable key and the asset type to load for it.
 */
using System;

[AttributeUsage(AttributeTargets.Field)]
public class AddressablesLoadAttribute : Attribute
{
    public string adress;
    public Type type;

    public AddressablesLoadAttribute(string adress, Type type)
    {
        this.adress = adress;
        this.type = type;
    }
}
