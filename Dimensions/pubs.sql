-- The pubs schema for LDim. On a real server, CREATE ASSEMBLY Dimensions FROM 'Dimensions.dll'
-- registers the assembly first.
CREATE TYPE dbo.LDim EXTERNAL NAME Dimensions.[Dimensions.LDim]
GO
CREATE TABLE dbo.Tiles (id int, length dbo.LDim)
GO
