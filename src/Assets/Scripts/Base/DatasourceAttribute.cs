using System;

// Marks a tuning value (health, weight, speed...) that the game's data tables set.
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class DatasourceAttribute : Attribute {
}
