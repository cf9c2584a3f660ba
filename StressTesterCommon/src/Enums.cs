/*
 * Option sets choosing the target connection type and the query selection order.
 */
namespace StressTesterCommon 
{ 
    public enum ConnectionType
    {
        SSAS=1,
        SQLServerDb = 2
    }

    public enum QueryPickMode
    {
        Sequential = 1,
        Random = 2
    }

    
}
