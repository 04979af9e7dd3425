/*
 * Finds methods by custom attributes using reflection, and invokes members by name. Attribute
 * types are compared by full name, not by Type identity, so an attribute type loaded in another
 * context with the same full name still matches. Only public instance methods of the object's
 * runtime type are searched. Matches compare the string form of attribute property values with the
 * requested text.
 */
using System;
using System.Reflection;


namespace InfoMHost
{
    /// <summary>
    /// Return true to stop the enumeration; objContext is passed through unchanged.
    /// </summary>
    public delegate bool EnumAttrMethodDelegate(MethodInfo method, object customAttr, object objContext);

    public class ReflectionHelper
    {
        public ReflectionHelper()
        {
        }

        /// <summary>
        /// Returns the first method whose first attribute of the given type has the named property
        /// with the given text value, or null.
        /// </summary>
        public static MethodInfo GetMethodByAttr(object obj, Type enumType, string attrMemberName, string attrMemberValue)
        {
            Type objectType = obj.GetType();

            MethodInfo[] objectMethods = objectType.GetMethods(  BindingFlags.Instance | BindingFlags.Public  );
            foreach ( MethodInfo aMethod in objectMethods )
            {
                object[] allAttributes = aMethod.GetCustomAttributes( false );
                foreach ( object customAttr in allAttributes )
                {
                    if ( customAttr.GetType().FullName == enumType.FullName )
                    {
                        PropertyInfo[] propList = customAttr.GetType().GetProperties
                                                      ( BindingFlags.Instance | BindingFlags.Public );
                        foreach ( PropertyInfo aProp in propList )
                        {
                            if ( aProp.Name == attrMemberName &&
                                 aProp.GetValue( customAttr, null ) != null &&
                                 aProp.GetValue( customAttr, null ).ToString() == attrMemberValue )
                                return aMethod;
                        }
                        // Only the first attribute of the requested type on a method is checked;
                        // further ones are ignored.
                        break;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Calls the callback for every attribute of the given type on each method, in reflection
        /// order, and returns true as soon as one call returns true.
        /// </summary>
        public static bool EnumMethodsByAttr(object obj, Type enumType, EnumAttrMethodDelegate callbackMethod, object objContext)
        {
            Type objectType = obj.GetType();

            MethodInfo[] objectMethods = objectType.GetMethods(  BindingFlags.Instance | BindingFlags.Public  );
            foreach ( MethodInfo aMethod in objectMethods )
            {
                object[] allAttributes = aMethod.GetCustomAttributes( false );
                foreach ( object customAttr in allAttributes )
                {
                    if ( customAttr.GetType().FullName == enumType.FullName )
                    {
                        if (callbackMethod(aMethod, customAttr, objContext))
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Multi-pair form of GetMethodByAttr. Every name must find a property with an equal value
        /// on the method's first attribute of the given type. An empty name array never matches.
        /// </summary>
        public static MethodInfo GetMethodByAttr(object obj, Type enumType, string[] attrMemberNames, string[] attrMemberValues)
        {
            Type objectType = obj.GetType();
            bool found = false;
            MethodInfo rMethod = null;

            MethodInfo[] objectMethods = objectType.GetMethods(  BindingFlags.Instance | BindingFlags.Public  );
            foreach ( MethodInfo aMethod in objectMethods ) // 메서드들
            {
                object[] allAttributes = aMethod.GetCustomAttributes( false );
                foreach ( object customAttr in allAttributes ) // 메서드의 속성들
                {
                    if ( customAttr.GetType().FullName == enumType.FullName ) // enumType(InfoPathEventHandler)이면
                    {
                        int valueIndex = 0;
                        foreach ( string checkName in attrMemberNames )
                        {
                            // attrMemberValues is indexed in step with attrMemberNames and must be
                            // at least as long.
                            string checkValue = attrMemberValues[valueIndex++];
                            found = false;

                            PropertyInfo[] propList = customAttr.GetType().GetProperties	// enumType의 속성을
                                                          ( BindingFlags.Instance | BindingFlags.Public ); // 나열
                            foreach ( PropertyInfo aProp in propList ) // 각 속성들을
                            {
                                object value = aProp.GetValue( customAttr, null );
                                if ( value == null )
                                    continue;

                                if ( aProp.Name == checkName &&	// 요청 속성명과 같고
                                     value.ToString() == checkValue ) // 전달값과 같으면
                                {
                                    found = true; // 찾음. (속성속성명으로 셋패됨)
                                    break;
                                }
                            } // 속성들

                            // The first failing pair rejects the attribute, leaving found false.
                            if (!found)
                                break;
                        }
                        if (found)
                            rMethod = aMethod;
                        // Exits the attribute loop after the first attribute of the given type,
                        // whether or not it matched.
                        break;
                    }

                    // Reached only for attributes of other types, so a match recorded on an
                    // earlier method ends the search here.
                    if (found)
                        return rMethod;
                }	// 이벤트핸들러 속성을 소유하는지 검사
            }

            // rMethod holds the most recently passing method seen before the search ended, or null
            // if none passed.
            return rMethod;
        }

        /// <summary>
        /// Loads the file and scans the named module's types for one carrying an attribute whose
        /// string form equals the attribute type's string form; with the default ToString both are
        /// full type names. Returns the full name of the first such type, or empty.
        /// </summary>
        public static string GetClassNameByAttr(string filePath, string modName, System.Type attrType)
        {
            Assembly anAssembly = Assembly.LoadFile( filePath );
            Module dllModule = anAssembly.GetModule( modName );

            foreach ( Type aType in dllModule.GetTypes() )
            {
                object[] arrAttrs = aType.GetCustomAttributes( false );
                foreach ( object obj in arrAttrs )
                {
                    string strAttrType = obj.ToString();
                    if ( strAttrType == attrType.ToString() )
                        return aType.ToString();
                } // foreach, Module 소유 모든 속성들순회
            } // foreach, 모드 소유 타입순회

            return string.Empty;
        }

        public static object CallGetProperty(object obj, string propName)
        {
            Type rType = obj.GetType();
            // Reads a public instance property by name through late binding.
            return rType.InvokeMember(propName, BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public,
                                      null, obj, null);
        }

        public static object CallGetField(object obj, string fieldName)
        {
            Type rType = obj.GetType();
            // Reads a non-public instance field by name, including ones FlattenHierarchy makes
            // visible from base types.
            return rType.InvokeMember(fieldName, BindingFlags.Instance | BindingFlags.NonPublic |
                                                BindingFlags.GetField | BindingFlags.FlattenHierarchy,
                                      null, obj, null);
        }

        /// <summary>
        /// Invokes a public instance or static method by case-insensitive name. ExactBinding
        /// requires argument types to match the parameters exactly, and OptionalParamBinding lets
        /// omitted optional parameters take their defaults.
        /// </summary>
        public static object CallFunc(object obj, string funcName, params object[] varParam)
        {
            Type rType = obj.GetType();
            return rType.InvokeMember(funcName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static |
                                                BindingFlags.InvokeMethod |
                                                BindingFlags.IgnoreCase | BindingFlags.OptionalParamBinding | BindingFlags.ExactBinding,
                                      null, obj, varParam);
        }
    }
}
