/*
 * Holds one typed OBD reading with its id and unit. SetValue converts incoming strings, or casts
 * other objects, to T and then raises PropertyChanged for DisplayValue so that bindings refresh.
 */
namespace TelroZa.Core.ViewModels.OBD;

using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

public class OBDValue<T> : IOBDValue, INotifyPropertyChanged
{

    public T value;

    public OBDValueEnum Id { get; set; }
    public string Unit { get; set; }
    public bool IsVisible { get; set; } = true;


    public OBDValue(OBDValueEnum id, string unit)
    {
        Id = id;
        Unit = unit;

    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }


    public OBDValue(OBDValueEnum id, string unit, T val, T demoval) : this(id, unit)
    {

        value = val;
    }


    /// <summary>
    /// Underscore plus the enum member name, so a member named X gives "_X".
    /// </summary>
    public string TranslationID => "_" + Enum.GetName(typeof(OBDValueEnum), Id);

    public void SetValue(object val)
    {
        try
        {
            // A parsed number re-enters SetValue and takes the cast branch, so a successful parse
            // notifies twice; a failed parse keeps the old value but still notifies.
            if (val is string && typeof(T) != typeof(string))
            {
                if (typeof(T) == typeof(double))
                {
                    if (double.TryParse((string)val, out double v))
                        SetValue(v);

                }
                else if (typeof(T) == typeof(int) && int.TryParse(((string)val).Split('.', ',')[0], out int i))
                {
                    SetValue(i);

                }
            }
            else
            {
                // An object that is not a T throws here; the catch swallows it, and no
                // notification is raised.
                value = (T)val;
            }

            OnPropertyChanged(nameof(DisplayValue));


        } catch (Exception)
        {

        }

    }



    public string ToString()
    {
        return value.ToString();
    }

    public string DisplayValue
    {
        get
        {
            // Booleans show as ON or OFF; every other value uses its own ToString.
            if (value is bool?)
            {
                var b = value as bool?;
                if (b.HasValue)
                {
                    if (b == false)
                        return "OFF";
                    else
                        return "ON";
                }
                else
                    return "";
            }

            return value.ToString();
        }
    }



}
