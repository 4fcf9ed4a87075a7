-- checklist.db 스키마 및 기본 데이터
-- DatabaseHelper.EnsureDatabaseFile 이 사용자 DB가 없을 때 이 스크립트로 DB를 만든다.
-- 날짜는 TEXT 'yyyy-MM-dd', ID는 INTEGER PRIMARY KEY, '없음'은 0 (외래키 제약 없음)

-- ===== 공사 정보 =====
CREATE TABLE Projects (
    ProjectId INTEGER PRIMARY KEY,
    ProjectName TEXT,
    PermitNumber TEXT,
    Location TEXT,
    ArchitecturalOwner TEXT,
    Architect TEXT,
    ProjectScale TEXT,
    TotalArea TEXT,
    Floors TEXT,
    MainPurpose TEXT,
    SupervisionTypeId INTEGER NOT NULL DEFAULT 0,
    MainStructure TEXT,
    PermitDate TEXT,
    StartDate TEXT,
    PlannedCompletionDate TEXT,
    ContractPeriodStart TEXT,
    ContractPeriodEnd TEXT,
    IsDeleted INTEGER NOT NULL DEFAULT 0,
    CreatedDate TEXT,
    ModifiedDate TEXT,
    DongCount INTEGER NOT NULL DEFAULT 0,
    Status TEXT DEFAULT '진행'
);

CREATE TABLE DongInfo (
    DongId INTEGER PRIMARY KEY,
    ProjectId INTEGER NOT NULL,
    DongName TEXT NOT NULL DEFAULT '',
    BasementFloors INTEGER NOT NULL DEFAULT 0,
    GroundFloors INTEGER NOT NULL DEFAULT 0,
    Description TEXT,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);

-- 환경설정 (0 또는 1행, 설정 창에서 생성)
CREATE TABLE Setup (
    SetupId INTEGER PRIMARY KEY,
    SupervisorName TEXT,
    LicenseNumber TEXT,
    FontName_SummaryReport TEXT,
    FontName_StepSupervisionLog TEXT,
    FontName_StepChecklist TEXT,
    FontName_TradeSupervisionLog TEXT,
    FontName_TradeChecklist TEXT,
    FontName_DailySupervisionLog TEXT,
    UseDocumentNumber INTEGER DEFAULT 1,
    DocumentNumberPrefix TEXT,
    SignatureImage BLOB,
    SignatureFileName TEXT,
    SignatureImageUpdatedAt TEXT,
    CreatedAt TEXT,
    UpdatedAt TEXT
);

-- ===== 기준 정보 (코드에서 수정하지 않음) =====
CREATE TABLE SupervisionType (
    Id INTEGER PRIMARY KEY,
    SupervisionType TEXT NOT NULL UNIQUE,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE StageName (
    Id INTEGER PRIMARY KEY,
    StageName TEXT NOT NULL UNIQUE,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE WorkType (
    Id INTEGER PRIMARY KEY,
    WorkType TEXT NOT NULL UNIQUE
);

CREATE TABLE MainDiscipline (
    MainDisciplineId INTEGER PRIMARY KEY,
    MainDisciplineName TEXT NOT NULL UNIQUE,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);

-- 공종/세부공종의 상위 관계는 ChecklistItemTrade 행으로 정해진다
CREATE TABLE Discipline (
    DisciplineId INTEGER PRIMARY KEY,
    DisciplineName TEXT NOT NULL UNIQUE,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);

-- '일반'이라는 세부공종은 두지 않는다 (공종 단위 항목의 표시 이름)
CREATE TABLE SubDiscipline (
    SubDisciplineId INTEGER PRIMARY KEY,
    SubDisciplineName TEXT NOT NULL UNIQUE
);

CREATE TABLE ContentCategory (
    ContentCategoryId INTEGER PRIMARY KEY,
    ContentCategoryName TEXT NOT NULL UNIQUE
);

-- 날씨 (항목 관리 창에서 추가/수정/삭제)
CREATE TABLE WeatherInfo (
    WeatherId INTEGER PRIMARY KEY AUTOINCREMENT,
    SkyCondition TEXT NOT NULL DEFAULT ''
);

-- ===== 점검 항목 마스터 =====
-- SupervisionType, StageName, WorkType 컬럼에는 각 테이블의 Id가 들어간다
CREATE TABLE ChecklistItemStep (
    ItemId INTEGER PRIMARY KEY,
    ReviewDetail TEXT,
    ReviewCategory TEXT,
    SupervisionType INTEGER DEFAULT 0,
    StageName INTEGER DEFAULT 0,
    WorkType INTEGER DEFAULT 0,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE ChecklistItemTrade (
    ItemId INTEGER PRIMARY KEY,
    ReviewDetail TEXT,
    StandardReference TEXT,
    SupervisionTypeId INTEGER DEFAULT 0,
    MainDisciplineId INTEGER DEFAULT 0,
    DisciplineId INTEGER DEFAULT 0,
    SubDisciplineId INTEGER DEFAULT 0,
    WorkTypeId INTEGER DEFAULT 0,
    ContentCategoryId INTEGER DEFAULT 0,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);

-- ===== 단계별 체크리스트 =====
-- c.* 와 조인 컬럼(StageName, DongName, WorkTypeName, ReviewCategory, ReviewDetail)이 겹치지 않게 한다
CREATE TABLE CLStep (
    CLStepId INTEGER PRIMARY KEY,
    ProjectId INTEGER NOT NULL,
    DongId INTEGER DEFAULT 0,
    SupervisionTypeId INTEGER NOT NULL DEFAULT 0,
    StageId INTEGER NOT NULL DEFAULT 0,
    WorkTypeId INTEGER NOT NULL DEFAULT 0,
    ChecklistItemStepId INTEGER NOT NULL DEFAULT 0,
    DocumentNumber TEXT,
    DocumentSeq INTEGER,
    IssuedDate TEXT,
    PeriodStart TEXT,
    PeriodEnd TEXT,
    IsCompliant INTEGER,
    ActionRequired TEXT,
    ChiefSupervisorSign TEXT,
    ArchitectAssistantSign TEXT,
    IsDeleted INTEGER NOT NULL DEFAULT 0,
    CreatedDate TEXT,
    ModifiedDate TEXT,
    Category TEXT,
    DisciplineSupervisorId INTEGER DEFAULT 0
);

-- ===== 공종별 체크리스트 =====
CREATE TABLE CLTrade (
    CLTradeId INTEGER PRIMARY KEY,
    ProjectId INTEGER NOT NULL,
    DongId INTEGER NOT NULL DEFAULT 0,
    ChecklistItemTradeId INTEGER NOT NULL,
    IssuedDate TEXT NOT NULL DEFAULT '',
    FloorInfo TEXT,
    Location TEXT,
    Category TEXT,
    IsCompliant INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0,  -- 1 양호, 2 건의, 3 해당없음
    ActionRequired TEXT,
    DocumentNumber TEXT,
    DocumentSeq INTEGER NOT NULL DEFAULT 0,
    SupervisionTypeId INTEGER DEFAULT 0,
    DisciplineId INTEGER DEFAULT 0,
    SubDisciplineId INTEGER NOT NULL DEFAULT 0,
    WorkTypeId INTEGER DEFAULT 0,
    StandardReference TEXT,
    ContractorInspectionDate TEXT,
    SupervisorInspectionDate TEXT,
    DisciplineManagerName TEXT,
    DisciplineSupervisorName TEXT,
    IsDeleted INTEGER NOT NULL DEFAULT 0,
    CreatedDate TEXT,
    ModifiedDate TEXT
);

-- ===== 감리일지 =====
CREATE TABLE SupervisionLog (
    LogId INTEGER PRIMARY KEY,
    ProjectId INTEGER NOT NULL,
    IssuedDate TEXT,
    DongId INTEGER NOT NULL DEFAULT 0,
    DocumentSeq INTEGER NOT NULL DEFAULT 0,
    DocumentNumber TEXT,
    Category TEXT,
    Weather TEXT,
    SpecialNote TEXT,
    IssueAndAction TEXT,
    IsDeleted INTEGER NOT NULL DEFAULT 0,
    CreatedAt TEXT,
    UpdatedAt TEXT
);

CREATE TABLE SupervisionLogCLTrade (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    SupervisionLogId INTEGER NOT NULL,
    CLTradeId INTEGER NOT NULL,
    FloorInfo TEXT,
    Location TEXT,
    IsDeleted INTEGER NOT NULL DEFAULT 0,
    CreatedAt TEXT,
    UpdatedAt TEXT,
    UNIQUE (SupervisionLogId, CLTradeId)
);

CREATE TABLE UserCLTrade (
    UserCLTradeId INTEGER PRIMARY KEY AUTOINCREMENT,
    ProjectId INTEGER NOT NULL,
    LogId INTEGER NOT NULL,
    DisciplineAndSub TEXT,
    WorkAndCategory TEXT,
    ReviewDetail TEXT,
    IsDeleted INTEGER NOT NULL DEFAULT 0,
    CreatedAt TEXT
);

-- ===== 감리자 / 시공자 =====
CREATE TABLE Supervisors (
    Id INTEGER PRIMARY KEY,
    ProjectId INTEGER NOT NULL,
    SupervisorName TEXT,
    LicenseNumber TEXT,
    ResponsiblePerson TEXT,
    SupervisionStartDate TEXT,
    SupervisionEndDate TEXT,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE DisciplineSupervisors (
    Id INTEGER PRIMARY KEY,
    ProjectId INTEGER NOT NULL,
    DisciplineName TEXT,
    SupervisorName TEXT NOT NULL DEFAULT '',
    LicenseNumber TEXT,
    SupervisionStartDate TEXT,
    SupervisionEndDate TEXT,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);

-- SELECT * 후 0번=Id, 1번=ProjectId 로 읽으므로 컬럼 순서 고정
CREATE TABLE Contractors (
    Id INTEGER PRIMARY KEY,
    ProjectId INTEGER NOT NULL,
    ContractorName TEXT,
    RegistrationNumber TEXT,
    ResponsiblePerson TEXT,
    InspectionStartDate TEXT,
    InspectionEndDate TEXT,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);

-- SELECT * 후 0번=Id, 1번=ContractorId 로 읽으므로 컬럼 순서 고정
CREATE TABLE DisciplineManagers (
    Id INTEGER PRIMARY KEY,
    ContractorId INTEGER NOT NULL,
    DisciplineName TEXT,
    ManagerName TEXT NOT NULL DEFAULT '',
    LicenseNumber TEXT,
    ParticipationStartDate TEXT,
    ParticipationEndDate TEXT,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);

-- ===== 기본 데이터 =====
-- 아래 ID와 이름은 코드가 직접 사용한다 (바꾸지 말 것)
INSERT INTO StageName (Id, StageName) VALUES (1, '공사전단계'), (2, '공사단계'), (3, '공사완료단계');
INSERT INTO WorkType (Id, WorkType) VALUES (1, '기본업무'), (2, '기본외업무');
INSERT INTO SupervisionType (Id, SupervisionType) VALUES (1, '비상주감리'), (2, '상주감리'), (3, '책임상주감리');
INSERT INTO WeatherInfo (SkyCondition) VALUES ('맑음'), ('구름많음'), ('흐림'), ('비'), ('눈');

INSERT INTO MainDiscipline (MainDisciplineId, MainDisciplineName) VALUES
    (1, '건축'), (2, '구조'), (3, '기계설비'), (4, '전기');

INSERT INTO Discipline (DisciplineId, DisciplineName) VALUES
    (1, '가설공사'), (2, '조적공사'), (3, '방수공사'), (4, '창호공사'),
    (5, '철근콘크리트공사'), (6, '철골공사'),
    (7, '급배수위생설비'), (8, '냉난방설비'),
    (9, '전력설비'), (10, '접지설비');

INSERT INTO SubDiscipline (SubDisciplineId, SubDisciplineName) VALUES
    (1, '철근공사'), (2, '거푸집공사'), (3, '콘크리트공사'), (4, '지하외벽방수'), (5, '옥상방수');

INSERT INTO ContentCategory (ContentCategoryId, ContentCategoryName) VALUES
    (1, '자재검수'), (2, '시공상태'), (3, '품질시험'), (4, '안전관리');

-- 단계별 점검 항목: 감리구분(1 비상주, 2 상주, 3 책임상주) x 단계(1~3), 업무구분 1 기본업무 / 2 기본외업무
INSERT INTO ChecklistItemStep (SupervisionType, StageName, WorkType, ReviewCategory, ReviewDetail) VALUES
    (1, 1, 1, '설계도서 검토', '설계도서(도면·시방서·구조계산서)의 내용 및 상호 일치 여부 검토'),
    (1, 1, 1, '착공 준비', '착공신고 서류(공사계획, 현장대리인 지정 등)의 적정성 확인'),
    (1, 1, 2, '현장 조사', '대지 경계, 인접 건축물 및 지하매설물 현황 조사'),
    (2, 1, 1, '설계도서 검토', '설계도서의 누락·오류 및 현장 여건과의 차이 검토'),
    (2, 1, 1, '시공계획 검토', '시공계획서 및 예정공정표의 적정성 검토·확인'),
    (2, 1, 2, '품질관리 계획', '품질시험계획서 및 주요 자재 반입계획 검토'),
    (3, 1, 1, '감리계획 수립', '감리업무 수행계획서 및 감리원 배치계획 작성'),
    (3, 1, 1, '시공계획 검토', '시공계획서, 예정공정표 및 상세시공도면 작성계획 검토'),
    (3, 1, 2, '안전관리 검토', '안전관리계획서 및 유해위험방지계획서의 적정성 검토'),
    (1, 2, 1, '시공 확인', '주요 공정(기초·골조·마감)별 설계도서 적합 시공 여부 확인'),
    (1, 2, 1, '자재 확인', '주요 건축자재의 규격·품질 및 시험성적서 확인'),
    (1, 2, 2, '설계변경 검토', '설계변경 사항의 적정성 검토 및 의견 제시'),
    (2, 2, 1, '시공 확인', '공정별 시공상태를 상시 확인하고 부적합 사항 시정 지시'),
    (2, 2, 1, '품질시험 확인', '콘크리트·철근 등 품질시험 입회 및 결과 확인'),
    (2, 2, 2, '공정 관리', '공정 지연 사유 분석 및 만회대책 검토'),
    (3, 2, 1, '상세시공도면 검토', '상세시공도면의 작성 및 시공 반영 여부 검토·확인'),
    (3, 2, 1, '품질시험 확인', '품질시험 입회 및 시험성과 검토, 불합격 자재 반출 확인'),
    (3, 2, 2, '안전관리 점검', '현장 안전관리 실태 점검 및 위험요소 개선 지도'),
    (1, 3, 1, '준공 검사', '설계도서와 실제 시공상태의 일치 여부 최종 확인'),
    (1, 3, 1, '감리완료보고서', '감리완료보고서 작성 및 사용승인 신청 서류 검토'),
    (1, 3, 2, '유지관리 자료', '준공도면 및 유지관리 지침서 검토'),
    (2, 3, 1, '준공 검사', '예비준공검사 실시 및 지적사항 보완 확인'),
    (2, 3, 1, '감리완료보고서', '감리중간·완료보고서 및 공사감리일지 정리'),
    (2, 3, 2, '하자 관리', '하자 보수 대상 목록 작성 및 보수계획 검토'),
    (3, 3, 1, '준공 검사', '준공검사 및 설비 시운전 결과 확인'),
    (3, 3, 1, '감리완료보고서', '감리완료보고서 작성 및 사용승인 관련 서류 검토·확인'),
    (3, 3, 2, '유지관리 자료', '준공도면, 시설물 유지관리 지침서 및 인수인계 서류 검토');

-- 공종별 점검 항목: 아래 목록을 감리구분마다 넣는다 (최소 감리구분 2 = 상주·책임상주만)
-- (순번, 분야, 공종, 세부공종(0=없음), 업무구분, 점검구분, 최소 감리구분, 검토내용, 관련기준)
INSERT INTO ChecklistItemTrade (MainDisciplineId, DisciplineId, SubDisciplineId, WorkTypeId, ContentCategoryId, ReviewDetail, StandardReference, SupervisionTypeId)
SELECT v.column2, v.column3, v.column4, v.column5, v.column6, v.column8, v.column9, s.Id
FROM (VALUES
    (1, 1, 1, 0, 1, 4, 1, '비계, 안전난간 및 추락방지망 설치 상태 확인', 'KCS 21 (가설공사), 산업안전보건기준에 관한 규칙'),
    (2, 1, 1, 0, 2, 2, 1, '가설울타리 및 현장 출입구 설치 상태 확인', 'KCS 21 (가설공사)'),
    (3, 1, 2, 0, 1, 1, 1, '벽돌·블록의 규격, 강도 및 시험성적서 확인', 'KS L 4201, KS F 4004'),
    (4, 1, 2, 0, 1, 2, 1, '줄눈 두께, 1일 쌓기 높이 및 테두리보·인방 설치 상태 확인', 'KCS 41 34 (조적공사)'),
    (5, 1, 3, 4, 1, 2, 1, '바탕면 건조 상태 및 방수층 겹침 이음 폭 확인', 'KCS 41 40 (방수공사)'),
    (6, 1, 3, 5, 1, 3, 1, '옥상 방수층 담수시험 실시 및 누수 여부 확인', 'KCS 41 40 (방수공사)'),
    (7, 1, 4, 0, 1, 1, 1, '창호재 규격, 유리 사양 및 단열 성능 시험성적서 확인', '건축물의 에너지절약설계기준'),
    (8, 1, 4, 0, 1, 2, 1, '창호 설치 수직·수평 및 틀 주위 충전·실링 상태 확인', '건축공사 표준시방서 창호 및 유리공사'),
    (9, 1, 4, 0, 2, 1, 2, '방화문 인정 제품 여부 및 자동닫힘장치 설치 확인', '건축물의 피난·방화구조 등의 기준에 관한 규칙'),
    (10, 2, 5, 1, 1, 1, 1, '철근 규격·강종 확인 및 시험성적서 검토', 'KS D 3504 (철근 콘크리트용 봉강)'),
    (11, 2, 5, 1, 1, 2, 1, '배근 간격, 피복두께, 정착 및 이음 길이 확인', 'KCS 14 20 11 (철근공사)'),
    (12, 2, 5, 2, 1, 2, 1, '거푸집 및 동바리 설치 상태, 수직도 및 긴결재 간격 확인', 'KCS 14 20 12 (거푸집 및 동바리)'),
    (13, 2, 5, 2, 2, 4, 2, '동바리 구조검토서 확인 및 해체 시기 적정성 검토', 'KCS 14 20 12 (거푸집 및 동바리)'),
    (14, 2, 5, 3, 1, 3, 1, '레미콘 납품서 확인 및 슬럼프·공기량·염화물 시험 입회', 'KS F 2402, KCS 14 20 10 (일반콘크리트)'),
    (15, 2, 5, 3, 1, 3, 1, '공시체 제작 및 압축강도 시험 결과 확인', 'KS F 2405 (콘크리트 압축강도 시험방법)'),
    (16, 2, 5, 3, 1, 2, 2, '타설 순서, 다짐 및 양생 상태 확인', 'KCS 14 20 10 (일반콘크리트)'),
    (17, 2, 6, 0, 1, 1, 1, '강재 규격 및 밀시트(Mill Sheet) 확인', 'KS D 3503, KS D 3515'),
    (18, 2, 6, 0, 1, 3, 1, '고력볼트 조임 검사 및 용접부 비파괴검사 결과 확인', 'KCS 14 31 (강구조공사)'),
    (19, 3, 7, 0, 1, 3, 1, '급수배관 수압시험 및 배수배관 통수시험 실시 확인', 'KCS 31 (기계설비공사)'),
    (20, 3, 7, 0, 1, 2, 1, '배관 구배, 지지 간격 및 보온 상태 확인', '건축물의 설비기준 등에 관한 규칙'),
    (21, 3, 8, 0, 1, 1, 1, '보일러·냉난방기 등 주요 장비의 사양 및 승인 여부 확인', '건축물의 설비기준 등에 관한 규칙'),
    (22, 3, 8, 0, 2, 3, 2, '시운전 및 TAB(시험·조정·평가) 결과 확인', 'KCS 31 (기계설비공사)'),
    (23, 4, 9, 0, 1, 2, 1, '분전반 설치 위치, 배선 규격 및 전선관 시공 상태 확인', 'KEC 232 (배선설비)'),
    (24, 4, 9, 0, 1, 3, 1, '절연저항 측정 결과 확인', '전기설비기술기준, 한국전기설비규정(KEC)'),
    (25, 4, 10, 0, 1, 3, 1, '접지저항 측정 및 접지선 규격·접속 상태 확인', 'KEC 140 (접지시스템)')
) v
JOIN SupervisionType s ON s.Id >= v.column7
ORDER BY s.Id, v.column1;
