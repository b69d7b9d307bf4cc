/*
 * Binding converter that negates a boolean in both directions, so true becomes false and false
 * becomes true. It throws InvalidOperationException unless the binding's target type is bool.
 */
using System;
using System.Windows.Data;

namespace StockChart
{
	[ValueConversion(typeof(bool), typeof(bool))]
    public class InverseBooleanConverter : IValueConverter  
    {  
        public Object Convert(Object value, Type targetType,Object parameter, System.Globalization.CultureInfo culture)  
        {  
            if (targetType != typeof(bool))  
                throw new InvalidOperationException("The target must be a boolean");  
    
            // The unboxing cast throws if the value is null or not a bool.
            return !(bool)value;  
        }  
    
        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)  
        {  
            if (targetType != typeof(bool))  
                throw new InvalidOperationException("The target must be a boolean");  
    
            // Negation is its own inverse, so converting back uses the same step.
            return !(bool)value;  
        }    
    }  

}
